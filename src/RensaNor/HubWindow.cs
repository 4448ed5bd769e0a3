using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RensaNor
{
    /// <summary>The hub's window in the game's settings dialog, and the building blocks HubKit
    /// draws with: the game's controls, taken as templates, and plain UI objects.</summary>
    internal static class HubWindow
    {
        // ---- palette
        internal static readonly Color Beige = new Color(0.94f, 0.88f, 0.75f, 1f);
        internal static readonly Color Muted = new Color(0.66f, 0.60f, 0.50f, 1f);
        internal static readonly Color Orange = new Color(1.00f, 0.62f, 0.18f, 1f);

        // The game's controls, copied by HubKit; null until the game's settings dialog was seen.
        internal static Button _tabT;
        internal static Toggle _toggleT;
        internal static Slider _sliderT;
        internal static TMP_Dropdown _dropT;
        internal static TMP_InputField _inputT;
        internal static TMP_FontAsset _headFont;
        internal static TMP_FontAsset _bodyFont;
        private static bool _taken;

        // Every input box on the pages; HubKit.Clear drops the destroyed ones.
        internal static readonly List<TMP_InputField> Fields = new List<TMP_InputField>();

        internal static bool Ready()
        {
            return _taken;
        }

        // ---- building blocks

        internal static RectTransform NewRect(Transform parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// <summary>The object's LayoutElement, added when missing; a negative size is left
        /// unset.</summary>
        internal static LayoutElement Layout(GameObject go, float width, float height)
        {
            LayoutElement le = go.GetComponent<LayoutElement>();
            if (le == null) le = go.AddComponent<LayoutElement>();
            if (width >= 0f) le.preferredWidth = width;
            if (height >= 0f) le.preferredHeight = height;
            return le;
        }

        /// <summary>Anchors the rectangle to its parent's edges, inset by the given margins.</summary>
        internal static void Stretch(RectTransform r, float left, float top, float right, float bottom)
        {
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = new Vector2(left, bottom);
            r.offsetMax = new Vector2(-right, -top);
        }

        /// <summary>A label that takes no pointer hits.</summary>
        internal static TMP_Text Text(Transform parent, string text, int size, Color colour, TMP_FontAsset font)
        {
            TextMeshProUGUI t = NewRect(parent, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            if (font != null) t.font = font;
            t.text = text;
            t.fontSize = size;
            t.color = colour;
            t.raycastTarget = false;
            return t;
        }

        /// <summary>A copy of the template with its listeners dropped and the given label; a plain
        /// button when there is no template.</summary>
        internal static Button TextButton(Transform parent, string text, Button template, int size)
        {
            Button b;
            if (template != null)
            {
                b = Copy(template, parent);
                b.onClick = new Button.ButtonClickedEvent();
            }
            else
            {
                RectTransform r = NewRect(parent, "Button");
                Image back = r.gameObject.AddComponent<Image>();
                back.color = new Color(0.20f, 0.17f, 0.14f, 1f);
                b = r.gameObject.AddComponent<Button>();
                b.targetGraphic = back;
                Stretch((RectTransform)Text(r, text, size, Beige, _bodyFont).transform, 0f, 0f, 0f, 0f);
            }
            TMP_Text label = b.GetComponentInChildren<TMP_Text>(true);
            if (label != null) { label.text = text; label.fontSize = size; }
            return b;
        }

        /// <summary>Copies the template's object under parent and returns the copy's component.</summary>
        internal static T Copy<T>(T template, Transform parent) where T : Component
        {
            return Object.Instantiate(template.gameObject, parent).GetComponent<T>();
        }

        /// <summary>Runs a callback; its exception is logged instead of breaking the UI event.</summary>
        internal static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e) { if (Hub.Log != null) Hub.Log.LogWarning("Mod hub: " + e); }
        }

        internal static void SetTooltip(GameObject go, string topic, string text)
        {
        }
    }
}
