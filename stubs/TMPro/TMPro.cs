// Stand-in for TextMeshPro's UI text, drop-down and input box: state and events only, no text
// layout or drawing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextWrappingModes { NoWrap = 0, Normal = 1 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1 }
    public enum TextAlignmentOptions { Left = 513, Center = 514 }

    public class TMP_FontAsset : Object
    {
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public Vector4 margin { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public class OptionData
        {
            public string text;

            public OptionData(string text) { this.text = text; }
        }

        private int _value;

        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        public RectTransform template { get; set; }
        public TMP_Text captionText { get; set; }
        public TMP_Text itemText { get; set; }

        public int value
        {
            get { return _value; }
            set { if (Set(value)) onValueChanged.Invoke(_value); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input);
        }

        private bool Set(int input)
        {
            int v = Mathf.Clamp(input, 0, options.Count - 1);
            if (v == _value) return false;
            _value = v;
            RefreshShownValue();
            return true;
        }

        /// <summary>
        /// In this stub, clearing the options resets the index but leaves the caption text as it
        /// was. TextMeshPro refreshes the shown value here.
        /// </summary>
        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        /// <summary>
        /// Adding options here does not refresh the caption. TextMeshPro calls RefreshShownValue
        /// after adding, so in this stub only a changed value updates the caption.
        /// </summary>
        public void AddOptions(List<string> texts)
        {
            foreach (string t in texts) options.Add(new OptionData(t));
        }

        // Writes the chosen option into the caption.
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = _value < options.Count ? options[_value].text : "";
        }
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        public enum ContentType { Standard }
        public enum LineType { SingleLine }

        private string _text = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public Graphic placeholder { get; set; }
        public TMP_Text textComponent { get; set; }

        public string text
        {
            get { return _text; }
            set { if (_text != value) { SetTextWithoutNotify(value); onValueChanged.Invoke(_text); } }
        }

        /// <summary>
        /// characterLimit is ignored in this stub. TextMeshPro cuts text longer than a positive
        /// limit down to that limit.
        /// </summary>
        public void SetTextWithoutNotify(string input)
        {
            _text = input ?? "";
            if (textComponent != null) textComponent.text = _text;
        }
    }
}
