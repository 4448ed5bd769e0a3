using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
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

        // The open settings dialog, and what this copy added to it.
        private static MonoBehaviour _dialog;
        private static Button _tab;
        private static RectTransform _window, _side, _content;
        private static TMP_Text _tip;
        private static string _chosen, _section;
        private static readonly Action<string, string> OpenHook = Open;

        internal static bool Ready()
        {
            return _taken;
        }

        // ---- the window

        /// <summary>Called by Hub.Register: patches the game's settings dialog so its controls
        /// are taken when it opens. False when the game has no such dialog.</summary>
        internal static bool Install(Harmony harmony)
        {
            Type dialog = AccessTools.TypeByName("Settings");
            MethodInfo awake = dialog == null ? null : AccessTools.Method(dialog, "Awake");
            if (awake == null)
            {
                if (Hub.Log != null) Hub.Log.LogWarning("Mod hub: the game's settings dialog was not found; no Mods tab.");
                return false;
            }
            harmony.Patch(awake, postfix: new HarmonyMethod(typeof(HubWindow), nameof(DialogAwake)));
            Hub.Host = Host;
            return true;
        }

        // The dialog's tab buttons, controls and fonts become the templates; the hosting copy
        // adds its tab.
        private static void DialogAwake(MonoBehaviour __instance)
        {
            Safe(() =>
            {
                _dialog = __instance;
                _tabT = __instance.GetComponentInChildren<Button>(true);
                _toggleT = __instance.GetComponentInChildren<Toggle>(true);
                _sliderT = __instance.GetComponentInChildren<Slider>(true);
                _dropT = __instance.GetComponentInChildren<TMP_Dropdown>(true);
                _inputT = __instance.GetComponentInChildren<TMP_InputField>(true);
                TMP_Text tabLabel = _tabT != null ? _tabT.GetComponentInChildren<TMP_Text>(true) : null;
                _headFont = tabLabel != null ? tabLabel.font : null;
                _bodyFont = _inputT != null && _inputT.textComponent != null ? _inputT.textComponent.font : _headFont;
                _taken = true;
                if (Hub.Hosting) AddTab();
            });
        }

        // Hub's switch: the hosting copy answers Open and shows its tab; the others take theirs away.
        private static void Host(bool on)
        {
            if (on)
            {
                AppDomain.CurrentDomain.SetData(Hub.OpenKey, OpenHook);
                if (_dialog != null) AddTab();
                return;
            }
            if (ReferenceEquals(AppDomain.CurrentDomain.GetData(Hub.OpenKey), OpenHook))
                AppDomain.CurrentDomain.SetData(Hub.OpenKey, null);
            if (_tab != null) Object.DestroyImmediate(_tab.gameObject);
            if (_window != null) Object.DestroyImmediate(_window.gameObject);
        }

        private static void AddTab()
        {
            if (_tab != null || _tabT == null) return;
            // The game's own tabs hide the window; the Mods tab, a copy made after this, does not.
            foreach (Button b in _tabT.transform.parent.GetComponentsInChildren<Button>(true))
                b.onClick.AddListener(() => { if (_window != null) _window.gameObject.SetActive(false); });
            _tab = HubKit.Button(_tabT.transform.parent, "Mods", Show);
        }

        private static void Open(string id, string section)
        {
            // Kept for the next click on Mods when no dialog is open.
            _chosen = id;
            _section = section;
            if (_dialog != null) Show();
        }

        private static void Show()
        {
            if (_window == null)
            {
                // Over the dialog's page, below its tab row.
                _window = NewRect(_dialog.transform, "Mods");
                Stretch(_window, 0f, 60f, 0f, 0f);
                _window.gameObject.AddComponent<Image>().color = new Color(0.10f, 0.09f, 0.08f, 0.98f);
                RectTransform body = HubKit.Row(_window, 12f, -1f);
                Stretch(body, 0f, 0f, 0f, 30f);
                _side = HubKit.Column(body, 2f, 8);
                HubKit.Size(_side, 240f);
                _content = HubKit.Column(body, 6f, 12);
                HubKit.Size(_content, HubKit.SettingWidth, -1f, 1f);
                _tip = HubKit.Text(_window, "", 14, Muted);
                Stretch(_tip.rectTransform, 12f, -1f, 12f, 0f);
                _tip.rectTransform.anchorMax = new Vector2(1f, 0f);
            }
            _window.gameObject.SetActive(true);
            _window.SetAsLastSibling();
            Draw();
        }

        // A side item per mod; the chosen mod's page, or its sections and a row per setting.
        private static void Draw()
        {
            HubKit.Clear(_side);
            HubKit.Clear(_content);
            List<Dictionary<string, object>> mods = Hub.Mods();
            Dictionary<string, object> mod = mods.FirstOrDefault(e => Hub.Get<string>(e, "id") == _chosen) ?? mods.FirstOrDefault();
            if (mod == null) return;
            _chosen = Hub.Get<string>(mod, "id");
            foreach (Dictionary<string, object> e in mods)
            {
                string id = Hub.Get<string>(e, "id");
                HubKit.SideItem(_side, Hub.Get<string>(e, "name"), e == mod, () => { _chosen = id; _section = null; Draw(); });
            }
            HubKit.Text(_content, Hub.Get<string>(mod, "name") + "  " + Hub.Get<string>(mod, "version"), 24, Beige, true);

            Action<object> page = Hub.Get<Action<object>>(mod, "page");
            if (page != null) { page(_content); return; }
            ConfigFile config = Hub.Get<ConfigFile>(mod, "config");
            if (config == null) return;
            List<string> sections = config.Select(kv => kv.Key.Section).Distinct().ToList();
            if (!sections.Contains(_section)) _section = sections.FirstOrDefault();
            if (sections.Count > 1)
                HubKit.Choices(_content, sections, sections.IndexOf(_section), i => { _section = sections[i]; Draw(); }, 120f);

            Func<string, object, bool> full = Hub.Get<Func<string, object, bool>>(mod, "full");
            if (full != null && full(_section, _content)) return;
            Func<ConfigEntryBase, object, float> rows = Hub.Get<Func<ConfigEntryBase, object, float>>(mod, "rows");
            foreach (ConfigEntryBase entry in config.Select(kv => kv.Value).Where(e => e.Definition.Section == _section))
                if (rows == null || rows(entry, _content) <= 0f) Setting(entry);
        }

        // The control for the setting's type; each change sets it at once.
        private static void Setting(ConfigEntryBase entry)
        {
            RectTransform controls = HubKit.SettingRow(_content, entry.Definition.Key, entry.Description.Description);
            Type type = entry.SettingType;
            object value = entry.BoxedValue;
            AcceptableValueBase accepted = entry.Description.AcceptableValues;
            Array list = Member(accepted, "AcceptableValues") as Array;
            object min = Member(accepted, "MinValue"), max = Member(accepted, "MaxValue");
            if (type == typeof(bool))
                HubKit.Toggle(controls, (bool)value, on => entry.BoxedValue = on);
            else if (type.IsEnum || list != null)
            {
                object[] values = (list ?? Enum.GetValues(type)).Cast<object>().ToArray();
                HubKit.Dropdown(controls, values.Select(v => v.ToString()).ToList(), Array.IndexOf(values, value),
                    i => entry.BoxedValue = values[i]);
            }
            else if (min != null && (type.IsPrimitive || type == typeof(decimal)))
            {
                bool whole = type != typeof(float) && type != typeof(double) && type != typeof(decimal);
                HubKit.Slider(controls, Convert.ToSingle(min), Convert.ToSingle(max), whole, Convert.ToSingle(value),
                    v => entry.BoxedValue = Convert.ChangeType(v, type, CultureInfo.InvariantCulture));
            }
            else if (type == typeof(Color))
                HubKit.ColourControl(controls, _content, (Color)value, c => entry.BoxedValue = c);
            else
                HubKit.Input(controls, entry.GetSerializedValue(), null, text => entry.SetSerializedValue(text));
            HubKit.IconButton(controls, HubKit.ResetIcon(), () => { entry.BoxedValue = entry.DefaultValue; Draw(); });
        }

        private static object Member(object o, string name)
        {
            PropertyInfo p = o == null ? null : o.GetType().GetProperty(name);
            return p == null ? null : p.GetValue(o);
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

        /// <summary>While the pointer rests on the object, the window's tip line shows the topic
        /// and the text.</summary>
        internal static void SetTooltip(GameObject go, string topic, string text)
        {
            EventTrigger trigger = go.GetComponent<EventTrigger>();
            if (trigger == null) trigger = go.AddComponent<EventTrigger>();
            string tip = string.IsNullOrEmpty(text) ? topic : topic + ": " + text;
            foreach (EventTriggerType type in new[] { EventTriggerType.PointerEnter, EventTriggerType.PointerExit })
            {
                string shown = type == EventTriggerType.PointerEnter ? tip : "";
                EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
                entry.callback.AddListener(ev => { if (_tip != null) _tip.text = shown; });
                trigger.triggers.Add(entry);
            }
        }
    }
}
