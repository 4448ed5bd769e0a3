/*
 * Builds the widgets of a mod settings hub on Unity UI and TextMeshPro: layout containers, labels,
 * buttons, toggles, sliders, drop-downs, text boxes, tiles, switches, setting rows, drawn icons
 * and a colour picker. The game-styled controls are copies of templates held on HubWindow, and
 * each copy gets fresh event objects before the caller's callback is wired in, usually through
 * HubWindow.Safe. When a template is missing, Toggle and Dropdown fall back to a plain cycling
 * button and return null, while Slider and Input build nothing and return null, so callers must
 * allow for null. Icon sprites are rasterised from alpha functions and cached by key, and the
 * colour wheel texture is cached once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

namespace RensaNor
{
    /// <summary>Widget constructors for building mod settings pages. Buttons, toggles,
    /// sliders, drop-downs and text boxes are copies of the game's own controls.</summary>
    internal static class HubKit
    {
        /// <summary>
        /// Static, so the diagnostic line in CleanDropdown is written once per process, on the
        /// first caption or item label met.
        /// </summary>
        static bool _dropLogged;
        /// <summary>
        /// SettingRow and its divider take this width, the right-hand controls area takes
        /// ControlsWidth, and Dropdown and Input default to ControlWidth.
        /// </summary>
        internal const float SettingWidth = 940f;
        internal const float ControlsWidth = 420f;
        internal const float ControlWidth = 260f;

        // ---- palette
        internal static readonly Color Beige = HubWindow.Beige;
        internal static readonly Color Muted = HubWindow.Muted;
        internal static readonly Color Orange = HubWindow.Orange;
        /// <summary>
        /// Gold marks a chosen tile's border, BoxColour shades Box panels, Highlight backs the
        /// chosen side item and Line colours setting dividers.
        /// </summary>
        internal static readonly Color Gold = new Color(1.00f, 0.85f, 0.36f, 1.0f);
        internal static readonly Color TileColour = new Color(0.08f, 0.07f, 0.06f, 0.95f);
        internal static readonly Color BoxColour = new Color(0f, 0f, 0f, 0.28f);
        internal static readonly Color Highlight = new Color(1.00f, 0.67f, 0.24f, 0.13f);
        internal static readonly Color Line = new Color(1f, 1f, 1f, 0.06f);

        /// <summary>
        /// The cache is keyed by name only, so the first call for a key fixes its size and shape
        /// and later calls with other sizes get that same sprite.
        /// </summary>
        static readonly Dictionary<string, Sprite> Shapes = new Dictionary<string, Sprite>();

        /// <summary>
        /// Forwards to HubWindow.Ready, with no checks of its own.
        /// </summary>
        internal static bool Ready()
        {
            return HubWindow.Ready();
        }

        // ---- layout

        /// <summary>A container that stacks its children vertically and sizes to them.</summary>
        internal static RectTransform Column(Transform parent, float spacing = 4f, int pad = 0)
        {
            // Children are stretched to the column's width but keep their own preferred heights.
            RectTransform r = HubWindow.NewRect(parent, "Column");
            VerticalLayoutGroup g = r.gameObject.AddComponent<VerticalLayoutGroup>();
            g.childControlWidth = true;
            g.childControlHeight = true;
            g.childForceExpandWidth = true;
            g.childForceExpandHeight = false;
            g.spacing = spacing;
            g.padding = new RectOffset(pad, pad, pad, pad);
            return r;
        }

        /// <summary>A container that stacks its children horizontally and sizes to them.</summary>
        internal static RectTransform Row(Transform parent, float spacing = 8f, float height = 34f)
        {
            RectTransform r = HubWindow.NewRect(parent, "Row");
            HorizontalLayoutGroup g = r.gameObject.AddComponent<HorizontalLayoutGroup>();
            g.childControlWidth = true;
            g.childControlHeight = true;
            g.childForceExpandWidth = false;
            g.childForceExpandHeight = false;
            g.childAlignment = TextAnchor.MiddleLeft;
            g.spacing = spacing;
            // Zero or a negative height leaves the row's height to its children; SettingRow passes
            // -1 for this reason.
            if (height > 0f) HubWindow.Layout(r.gameObject, -1f, height);
            return r;
        }

        /// <summary>An indented, shaded column; with fill off its children keep their own widths.</summary>
        internal static RectTransform Box(Transform parent, int indent = 20, bool fill = true)
        {
            // Two nested columns: the outer one carries the indent as left padding and the inner
            // one carries the shade and 10 px padding. The inner one is returned, so callers add
            // to the shaded part and must destroy its parent to remove the whole box.
            RectTransform box = Column(parent, 0f, 0);
            VerticalLayoutGroup g = (VerticalLayoutGroup)box.GetComponent<LayoutGroup>();
            g.padding = new RectOffset(indent, 0, 0, 0);
            g.childForceExpandWidth = fill;
            RectTransform bg = Column(box, 6f, 10);
            bg.gameObject.AddComponent<Image>().color = BoxColour;
            // With fill off, neither level stretches its children, so each keeps its preferred
            // width.
            if (!fill) ((VerticalLayoutGroup)bg.GetComponent<LayoutGroup>()).childForceExpandWidth = false;
            return bg;
        }

        /// <summary>A grid of fixed-size cells - for tile pickers.</summary>
        internal static RectTransform Grid(Transform parent, float cellW, float cellH, float gap = 4f)
        {
            RectTransform r = HubWindow.NewRect(parent, "Grid");
            GridLayoutGroup g = r.gameObject.AddComponent<GridLayoutGroup>();
            g.cellSize = new Vector2(cellW, cellH);
            g.spacing = new Vector2(gap, gap);
            g.startCorner = GridLayoutGroup.Corner.UpperLeft;
            g.startAxis = GridLayoutGroup.Axis.Horizontal;
            g.childAlignment = TextAnchor.UpperLeft;
            // A flexible constraint lets the cells wrap onto new lines at the grid's width rather
            // than a fixed column count.
            g.constraint = GridLayoutGroup.Constraint.Flexible;
            return r;
        }

        /// <summary>A fixed-width spacer inside a Row.</summary>
        internal static void Space(Transform parent, float width)
        {
            // The height of 1 only keeps the spacer from collapsing; its width is what the row
            // sees.
            HubWindow.Layout(HubWindow.NewRect(parent, "Space").gameObject, width, 1f);
        }

        internal static void Clear(Transform t)
        {
            // The children are copied into a list first because DestroyImmediate changes the
            // hierarchy while it is being walked. Destroyed input boxes then compare equal to null
            // under Unity's overloaded equality, so RemoveAll drops the entries Input registered
            // for them.
            foreach (Transform c in t.Cast<Transform>().ToList()) Object.DestroyImmediate(c.gameObject);
            HubWindow.Fields.RemoveAll(f => f == null);
        }

        /// <summary>
        /// Returns the same component for chaining; a flexible weight of zero or less leaves the
        /// value set by Layout.
        /// </summary>
        internal static T Size<T>(T c, float width, float height = -1f, float flexible = 0f) where T : Component
        {
            LayoutElement le = HubWindow.Layout(c.gameObject, width, height);
            if (flexible > 0f) le.flexibleWidth = flexible;
            return c;
        }

        // ---- labels

        internal static TMP_Text Text(Transform parent, string text, int size = 17, Color? colour = null,
            bool heading = false, float width = -1f)
        {
            // A heading uses the heading font, falling back to the body font when none is loaded;
            // a width below zero leaves the label's width to its layout.
            TMP_Text t = HubWindow.Text(parent, text, size, colour ?? Beige,
                heading ? HubWindow._headFont ?? HubWindow._bodyFont : HubWindow._bodyFont);
            if (width >= 0f) HubWindow.Layout(t.gameObject, width, -1f);
            return t;
        }

        // ---- buttons

        /// <summary>The game's own text button.</summary>
        internal static Button Button(Transform parent, string text, Action click, float width = 160f,
            float height = 30f, int size = 15)
        {
            // Copies the game's tab button template, so every text button shares its look.
            Button b = HubWindow.TextButton(parent, text, HubWindow._tabT, size);
            // Labels stay on one line and shrink from the given size down to 11 at most,
            // then truncate with an ellipsis.
            foreach (TMP_Text label in b.GetComponentsInChildren<TMP_Text>(true))
            {
                label.textWrappingMode = TextWrappingModes.NoWrap;
                label.overflowMode = TextOverflowModes.Ellipsis;
                label.enableAutoSizing = true;
                label.fontSizeMax = size;
                // Math.Min keeps the minimum from passing the maximum: size 15 shrinks between 11
                // and 15, while size 9 stays fixed at 9.
                label.fontSizeMin = Math.Min(size, 11);
                label.margin = new Vector4(6f, 0f, 6f, 0f);
            }
            HubWindow.Layout(b.gameObject, width, height);
            // A null click adds no listener, which lets Choices attach its own handler instead.
            if (click != null) b.onClick.AddListener(() => HubWindow.Safe(click));
            return b;
        }

        internal static void SetText(Button b, string text)
        {
            // Accepts a null button and a button without a label, doing nothing in either case.
            TMP_Text t = b != null ? b.GetComponentInChildren<TMP_Text>(true) : null;
            if (t != null) t.text = text;
        }

        // ---- toggles

        internal static Toggle Toggle(Transform parent, bool on, Action<bool> changed)
        {
            // Without a toggle template an On/Off button stands in. It flips the captured on flag
            // and calls changed directly, and the method still returns null even though a control
            // was built.
            if (HubWindow._toggleT == null)
            {
                Button fallback = null;
                // The variable is declared first so the click lambda can refer to the button it is
                // passed to.
                fallback = Button(parent, on ? "On" : "Off", () => { on = !on; SetText(fallback, on ? "On" : "Off"); changed(on); },
                    70f, 30f, 15);
                return null;
            }
            Toggle tg = HubWindow.Copy(HubWindow._toggleT, parent);
            // Template labels are hidden and every graphic stops taking clicks; the root graphic
            // is then switched back on, so clicks land on the toggle itself. A fully transparent
            // Image is added when the root has no graphic of its own.
            foreach (TMP_Text t in tg.GetComponentsInChildren<TMP_Text>(true)) t.gameObject.SetActive(false);
            foreach (Graphic g in tg.GetComponentsInChildren<Graphic>(true)) g.raycastTarget = false;
            Graphic box = tg.GetComponent<Graphic>();
            if (box == null)
            {
                Image img = tg.gameObject.AddComponent<Image>();
                img.color = new Color(0f, 0f, 0f, 0f);
                box = img;
            }
            box.raycastTarget = true;
            // Any child stretched by its anchors is centred and capped at 24 by 24 so it stays
            // inside the 40 by 30 slot. For example, a child 100 by 30 becomes 24 by 24. Its size
            // is read before the anchors change, because changing them changes the rect.
            foreach (RectTransform rt in tg.transform.Cast<Transform>().OfType<RectTransform>())
            {
                if (rt.anchorMin != rt.anchorMax)
                {
                    Rect size = rt.rect;
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    rt.anchorMin = rt.anchorMax;
                    rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = new Vector2(Mathf.Min(size.width, 24f), Mathf.Min(size.height, 24f));
                }
            }
            // A new event drops every listener copied from the template. The group is cleared so
            // the copy is not tied to the template's group, and isOn is set before the listener is
            // added so the starting value does not fire changed.
            tg.onValueChanged = new Toggle.ToggleEvent();
            tg.group = null;
            tg.isOn = on;
            tg.onValueChanged.AddListener(v => HubWindow.Safe(() => changed(v)));
            HubWindow.Layout(tg.gameObject, 40f, 30f);
            return tg;
        }

        // ---- sliders

        internal static Slider Slider(Transform parent, float min, float max, bool whole, float value,
            Action<float> changed, float width = 220f, Func<float, string> show = null)
        {
            // The default readout shows whole values as integers and others with at most two
            // decimals in invariant culture: 0.5 shows "0.5" and 1.234 shows "1.23".
            show = show ?? (v => whole ? Mathf.RoundToInt(v).ToString(CultureInfo.InvariantCulture)
                : v.ToString("0.##", CultureInfo.InvariantCulture));
            if (HubWindow._sliderT == null) return null;
            Slider s = HubWindow.Copy(HubWindow._sliderT, parent);
            // The copied labels are cleared; our readout beside the bar is the only
            // text a slider shows.
            foreach (TMP_Text t in s.GetComponentsInChildren<TMP_Text>(true)) t.text = "";
            OnlyBarTakesClicks(s);
            // The event is replaced before the range and value are set, so those assignments
            // cannot reach changed. Min and max come before the value so Unity's slider clamps it
            // into the new range.
            s.onValueChanged = new Slider.SliderEvent();
            s.minValue = min; s.maxValue = max; s.wholeNumbers = whole; s.value = value;
            HubWindow.Layout(s.gameObject, width, 24f);
            // The readout is a separate 60-wide label added to the same parent after the slider,
            // so in a row it sits to the slider's right.
            TMP_Text readout = Text(parent, show(value), 16, Beige, false, 60f);
            // The readout is updated outside Safe and before the callback, so it stays current
            // even if the callback fails.
            s.onValueChanged.AddListener(v => { readout.text = show(v); HubWindow.Safe(() => changed(v)); });
            return s;
        }

        /// <summary>Only the slider's own graphic takes clicks; its children don't.</summary>
        internal static void OnlyBarTakesClicks(Slider s)
        {
            // Only the root graphic stays a raycast target, so every pointer event lands on the
            // Slider's own object rather than on a child graphic; a transparent Image stands in
            // when the root has no graphic.
            foreach (Graphic g in s.GetComponentsInChildren<Graphic>(true))
                g.raycastTarget = false;
            Graphic bar = s.GetComponent<Graphic>();
            if (bar == null)
            {
                Image img = s.gameObject.AddComponent<Image>();
                img.color = new Color(0f, 0f, 0f, 0f);
                bar = img;
            }
            bar.raycastTarget = true;
        }

        // ---- drop-down

        internal static TMP_Dropdown Dropdown(Transform parent, List<string> options, int index,
            Action<int> changed, float width = ControlWidth)
        {
            // Without a drop-down template, a button cycles through the options using the captured
            // index, which wraps with the modulo: with 3 options, index 2 goes to 0. A negative
            // index shows the first option. The list must hold at least one option.
            if (HubWindow._dropT == null)
            {
                // plain button that cycles when the game's drop-down cannot be cloned
                Button fallback = null;
                fallback = Button(parent, options[Math.Max(0, index)], () =>
                {
                    index = (index + 1) % options.Count;
                    SetText(fallback, options[index]);
                    changed(index);
                }, width, 30f, 15);
                return null;
            }
            // The event is replaced before the options are cleared and refilled, so none of those
            // steps calls changed. SetValueWithoutNotify also keeps the start silent, with a
            // negative index treated as 0, and RefreshShownValue then redraws the caption.
            TMP_Dropdown d = CleanDropdown(HubWindow.Copy(HubWindow._dropT, parent));
            d.onValueChanged = new TMP_Dropdown.DropdownEvent();
            d.ClearOptions();
            d.AddOptions(options);
            d.SetValueWithoutNotify(Math.Max(0, index));
            d.RefreshShownValue();
            d.onValueChanged.AddListener(i => HubWindow.Safe(() => changed(i)));
            HubWindow.Layout(d.gameObject, width, 30f);
            return d;
        }

        /// <summary>The copied drop-down's caption and item labels get a fixed size without
        /// auto-sizing, the caption stretched over the whole drop-down; other labels outside
        /// the template are hidden.</summary>
        internal static TMP_Dropdown CleanDropdown(TMP_Dropdown d)
        {
            // Caption and item labels get a fixed 16 pt font on one line with no clipping. The
            // caption is centred and items are left-aligned.
            foreach (TMP_Text t in d.GetComponentsInChildren<TMP_Text>(true))
            {
                if (t == d.captionText || t == d.itemText)
                {
                    if (!_dropLogged)
                    {
                        _dropLogged = true;
                        if (Hub.Log != null)
                            Hub.Log.LogInfo($"Mod hub drop-down text: '{t.name}' box {t.rectTransform.rect.size}, autosize {t.enableAutoSizing} ({t.fontSizeMin}-{t.fontSizeMax}), overflow {t.overflowMode}, parent '{t.transform.parent?.name}'.");
                    }
                    t.enableAutoSizing = false;
                    t.fontSize = 16f;
                    t.textWrappingMode = TextWrappingModes.NoWrap;
                    t.overflowMode = TextOverflowModes.Overflow;
                    t.alignment = t == d.captionText ? TextAlignmentOptions.Center : TextAlignmentOptions.Left;
                    if (t == d.captionText)
                    {
                        // Anchored to the whole drop-down.
                        RectTransform r = t.rectTransform;
                        // With worldPositionStays false, the caption is moved under the drop-down
                        // root and stretched over it with 10 px side insets, so its box no longer
                        // depends on its old parent.
                        r.SetParent(d.transform, false);
                        r.anchorMin = Vector2.zero;
                        r.anchorMax = Vector2.one;
                        r.offsetMin = new Vector2(10f, 0f);
                        r.offsetMax = new Vector2(-10f, 0f);
                    }
                }
                else if (d.template == null || !t.transform.IsChildOf(d.template))
                {
                    // leftover pool labels
                    t.gameObject.SetActive(false);
                }
            }
            return d;
        }

        // ---- input boxes

        internal static TMP_InputField Input(Transform parent, string text, Action<string> changed,
            Action<string> done = null, float width = ControlWidth, string placeholder = "")
        {
            // Every event is replaced so the template's listeners are dropped. A characterLimit of
            // 0 means no limit in TMP_InputField, and the placeholder is set only when it is a TMP
            // label.
            if (HubWindow._inputT == null) return null;
            TMP_InputField f = HubWindow.Copy(HubWindow._inputT, parent);
            f.onValueChanged = new TMP_InputField.OnChangeEvent();
            f.onEndEdit = new TMP_InputField.SubmitEvent();
            f.onSubmit = new TMP_InputField.SubmitEvent();
            f.onSelect = new TMP_InputField.SelectionEvent();
            f.onDeselect = new TMP_InputField.SelectionEvent();
            f.characterLimit = 0;
            f.contentType = TMP_InputField.ContentType.Standard;
            f.lineType = TMP_InputField.LineType.SingleLine;
            if (f.placeholder is TMP_Text ph) ph.text = placeholder;
            // The text is set before any listener is added, so the starting value never reaches
            // changed; null becomes an empty string.
            f.SetTextWithoutNotify(text ?? string.Empty);
            if (changed != null) f.onValueChanged.AddListener(v => HubWindow.Safe(() => changed(v)));
            if (done != null) f.onEndEdit.AddListener(v => HubWindow.Safe(() => done(v)));
            // Each box is listed in HubWindow.Fields, and Clear removes entries whose objects have
            // been destroyed.
            HubWindow.Fields.Add(f);
            HubWindow.Layout(f.gameObject, width, 30f);
            return f;
        }

        // ---- tiles and swatches

        /// <summary>A square tile: gold border when chosen, dark otherwise.</summary>
        internal static Button Tile(Transform parent, Sprite sprite, bool chosen, Action click,
            float size = 40f, string tip = null)
        {
            // The root Image is the border and the button's target, a child named Back fills it
            // with a 2 px inset, and an optional picture sits 4 px in. The child images take no
            // clicks. ColourPicker finds Back by name to recolour preset tiles.
            RectTransform r = HubWindow.NewRect(parent, "Tile");
            HubWindow.Layout(r.gameObject, size, size);
            Image border = r.gameObject.AddComponent<Image>();
            border.color = chosen ? Gold : TileColour;
            Button b = r.gameObject.AddComponent<Button>();
            b.targetGraphic = border;
            // The fill is a child inset two pixels, so the border shows around it.
            RectTransform back = HubWindow.NewRect(r, "Back");
            HubWindow.Stretch(back, 2f, 2f, 2f, 2f);
            back.gameObject.AddComponent<Image>().color = TileColour;
            back.GetComponent<Image>().raycastTarget = false;
            if (sprite != null)
            {
                RectTransform pr = HubWindow.NewRect(r, "Picture");
                HubWindow.Stretch(pr, 4f, 4f, 4f, 4f);
                Image p = pr.gameObject.AddComponent<Image>();
                p.sprite = sprite;
                p.preserveAspect = true;
                p.raycastTarget = false;
            }
            if (click != null) b.onClick.AddListener(() => HubWindow.Safe(click));
            // The tip becomes the tooltip topic with empty body text.
            if (!string.IsNullOrEmpty(tip)) Tooltip(r.gameObject, tip, "");
            return b;
        }

        internal static Image Swatch(Transform parent, Color c, float w = 30f, float h = 24f)
        {
            RectTransform r = HubWindow.NewRect(parent, "Swatch");
            Image img = r.gameObject.AddComponent<Image>();
            // The alpha is forced to 1 so the swatch shows the colour itself, never its
            // transparency.
            img.color = new Color(c.r, c.g, c.b, 1f);
            HubWindow.Layout(r.gameObject, w, h);
            return img;
        }

        internal static void Tooltip(GameObject go, string topic, string text)
        {
            HubWindow.SetTooltip(go, topic, text);
        }

        /// <summary>A pill switch drawn from vector masks.</summary>
        internal static GameObject Switch(Transform parent, bool on, Action<bool> changed)
        {
            // A 50 by 26 pill with a 20 by 20 knob anchored at the left middle. With the knob's
            // pivot at its centre, x 12 and x 38 leave 2 px between knob and pill on either side.
            RectTransform r = HubWindow.NewRect(parent, "Switch");
            HubWindow.Layout(r.gameObject, 50f, 26f);
            Image back = r.gameObject.AddComponent<Image>();
            back.sprite = Shape("pill", 50, 26, PillAlpha);
            RectTransform knob = HubWindow.NewRect(r, "Knob");
            knob.anchorMin = knob.anchorMax = new Vector2(0f, 0.5f);
            knob.sizeDelta = new Vector2(20f, 20f);
            Image k = knob.gameObject.AddComponent<Image>();
            // A disc of radius 0.48 nearly fills the unit square; its soft edge comes from the
            // sub-sampling in Shape.
            k.sprite = Shape("dot", 20, 20, (x, y) => Disc(x, y, 0.5f, 0.5f, 0.48f));
            k.raycastTarget = false;
            Button b = r.gameObject.AddComponent<Button>();
            b.targetGraphic = back;

            // show reads the captured on flag. It runs once now and again after each flip, before
            // changed is called. Unlike Toggle, this needs no template and never returns null.
            Action show = () =>
            {
                back.color = on ? new Color(0.62f, 0.38f, 0.10f, 1f) : new Color(0.24f, 0.20f, 0.17f, 1f);
                k.color = on ? new Color(1.00f, 0.81f, 0.50f, 1f) : new Color(0.60f, 0.54f, 0.44f, 1f);
                knob.anchoredPosition = new Vector2(on ? 38f : 12f, 0f);
            };
            show();
            b.onClick.AddListener(() => { on = !on; show(); HubWindow.Safe(() => changed(on)); });
            return r.gameObject;
        }

        // ---- choices

        /// <summary>Buttons side by side; the chosen one is not clickable.</summary>
        internal static RectTransform Choices(Transform parent, List<string> options, int index,
            Action<int> changed, float width = 78f)
        {
            // Buttons are made without a click action and then get their own listener, with at
            // copying i so each closure keeps its own index.
            RectTransform row = Row(parent, 4f, 32f);
            List<Button> buttons = new List<Button>();
            for (int i = 0; i < options.Count; i++)
            {
                int at = i;
                Button b = Button(row, options[i], null, width, 30f, 14);
                b.onClick.AddListener(() =>
                {
                    // The handler runs after the loop has finished, so buttons holds every button
                    // by then; only the chosen one is greyed out.
                    for (int j = 0; j < buttons.Count; j++) buttons[j].interactable = j != at;
                    HubWindow.Safe(() => changed(at));
                });
                buttons.Add(b);
            }
            // An index outside the list leaves every button clickable.
            for (int i = 0; i < buttons.Count; i++) buttons[i].interactable = i != index;
            return row;
        }

        // ---- side navigation

        internal static Button SideItem(Transform parent, string text, bool chosen, Action click)
        {
            RectTransform r = HubWindow.NewRect(parent, "Section");
            HubWindow.Layout(r.gameObject, -1f, 40f);
            Image img = r.gameObject.AddComponent<Image>();
            // Unchosen items are fully transparent and show only their label.
            img.color = chosen ? Highlight : new Color(0f, 0f, 0f, 0f);
            Button b = r.gameObject.AddComponent<Button>();
            b.targetGraphic = img;
            ColorBlock cb = b.colors;
            // Tint values above 1 multiply the graphic's own colour upwards on hover.
            cb.highlightedColor = new Color(1.6f, 1.6f, 1.6f, 1f);
            b.colors = cb;

            if (chosen)
            {
                // A 3 px orange strip pinned to the left edge over the full height marks the
                // chosen item.
                RectTransform bar = HubWindow.NewRect(r, "Bar");
                bar.anchorMin = new Vector2(0f, 0f);
                bar.anchorMax = new Vector2(0f, 1f);
                bar.pivot = new Vector2(0f, 0.5f);
                bar.sizeDelta = new Vector2(3f, 0f);
                bar.anchoredPosition = Vector2.zero;
                Image barImage = bar.gameObject.AddComponent<Image>();
                barImage.color = Orange;
                barImage.raycastTarget = false;
            }
            TMP_Text label = Text(r, text, 17, chosen ? new Color(1.00f, 0.81f, 0.50f, 1f)
                : new Color(0.80f, 0.73f, 0.60f, 1f), false);
            // The label is stretched over the item with insets rather than laid out, and any
            // LayoutElement on it is removed.
            HubWindow.Stretch((RectTransform)label.transform, 18f, 0f, 8f, 0f);
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;
            Object.DestroyImmediate(label.GetComponent<LayoutElement>());
            if (click != null) b.onClick.AddListener(() => HubWindow.Safe(click));
            return b;
        }

        // ---- settings rows: name and first sentence on the left, controls on the
        //      right, a divider line below

        internal static RectTransform SettingRow(Transform parent, string name, string description)
        {
            // The row's height is left to its content: the preferred height is unset again after
            // Layout, so a wrapped description can make the row taller. The padding is 12 px left,
            // 8 right, 6 top and 9 bottom.
            RectTransform row = Row(parent, 12f, -1f);
            LayoutElement le = HubWindow.Layout(row.gameObject, SettingWidth, 54f);
            le.flexibleWidth = 1f;
            le.preferredHeight = -1f;
            ((HorizontalLayoutGroup)row.GetComponent<LayoutGroup>()).padding = new RectOffset(12, 8, 6, 9);
            RectTransform col = Column(row, 2f, 0);
            // The left column prefers 300 px and has flexible weight 1, so it takes all the width
            // not used by the fixed 420 px controls area.
            Size(col, 300f, -1f, 1f);
            TMP_Text title = Text(col, name);
            title.textWrappingMode = TextWrappingModes.NoWrap;
            title.overflowMode = TextOverflowModes.Ellipsis;
            string oneLine = FirstSentence(description);
            if (!string.IsNullOrEmpty(oneLine))
            {
                TMP_Text sub = Text(col, oneLine, 13, Muted);
                sub.textWrappingMode = TextWrappingModes.Normal;
            }
            // The full description rides the tooltip.
            if (!string.IsNullOrEmpty(description))
            {
                // The title must be a raycast target to receive hover, or the tooltip holding the
                // full description would never appear.
                title.raycastTarget = true;
                Tooltip(title.gameObject, name, description);
            }
            // Callers put their controls into this right-aligned row, which is why it is returned.
            RectTransform rightRow = Row(row, 8f, -1f);
            ((HorizontalLayoutGroup)rightRow.GetComponent<LayoutGroup>()).childAlignment = TextAnchor.MiddleRight;
            HubWindow.Layout(rightRow.gameObject, ControlsWidth, 40f);
            // The divider is added to the parent, not the row, so it follows the row as a sibling.
            // ColourControl finds it by the name Line.
            RectTransform line = HubWindow.NewRect(parent, "Line");
            HubWindow.Layout(line.gameObject, SettingWidth, 1f).flexibleWidth = 1f;
            line.gameObject.AddComponent<Image>().color = Line;
            return rightRow;
        }

        static string FirstSentence(string text)
        {
            // Null and empty text are returned unchanged.
            if (string.IsNullOrEmpty(text)) return text;
            // Cut at the first sentence, and at 110 characters.
            int cut = text.IndexOf(". ", StringComparison.Ordinal);
            // Only ". " counts as a sentence end, and a match at index 0 is ignored. The period is
            // kept: "Shows hints. Off by default." gives "Shows hints.". Text over 110 characters
            // becomes its first 107 plus "...", exactly 110.
            string one = cut > 0 ? text.Substring(0, cut + 1) : text;
            return one.Length <= 110 ? one : one.Substring(0, 107) + "...";
        }

        // ---- icons

        /// <summary>An icon button (image-only, lighter on hover).</summary>
        internal static Button IconButton(Transform parent, Sprite sprite, Action click,
            float size = 22f, Color? colour = null)
        {
            RectTransform r = HubWindow.NewRect(parent, "Icon");
            // The slot is size plus 6 and the picture is inset 3 on each side, so the picture
            // itself is exactly size square. The transparent back catches clicks across the whole
            // slot.
            HubWindow.Layout(r.gameObject, size + 6f, size + 6f);
            Image back = r.gameObject.AddComponent<Image>();
            back.color = new Color(0f, 0f, 0f, 0f);
            RectTransform pr = HubWindow.NewRect(r, "Picture");
            HubWindow.Stretch(pr, 3f, 3f, 3f, 3f);
            Image p = pr.gameObject.AddComponent<Image>();
            p.sprite = sprite;
            p.color = colour ?? new Color(0.80f, 0.70f, 0.50f, 1f);
            Button b = r.gameObject.AddComponent<Button>();
            // The picture is the tint target, so hover lightens the icon itself, with channels
            // above 1 raising its colour.
            b.targetGraphic = p;
            ColorBlock cb = b.colors;
            cb.highlightedColor = new Color(1.3f, 1.2f, 1.0f, 1f);
            b.colors = cb;
            if (click != null) b.onClick.AddListener(() => HubWindow.Safe(click));
            return b;
        }

        // ---- vector masks

        internal static Sprite Shape(string key, int w, int h, Func<float, float, float> alpha)
        {
            // A cached sprite is reused unless Unity has destroyed it, in which case it is rebuilt
            // under the same key.
            if (Shapes.TryGetValue(key, out Sprite existing) && existing != null) return existing;
            // Twice the size, with 4 sub-samples per pixel for smooth edges.
            int width = w * 2, height = h * 2;
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            // HideAndDontSave keeps the texture out of the hierarchy and out of saves, and stops
            // UnloadUnusedAssets from freeing it.
            tex.hideFlags = HideFlags.HideAndDontSave;
            tex.wrapMode = TextureWrapMode.Clamp;
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    float a = 0f;
                    for (int sy = 0; sy < 2; sy++)
                        for (int sx = 0; sx < 2; sx++)
                            a += Mathf.Clamp01(alpha((x + 0.25f + sx * 0.5f) / width,
                                (y + 0.25f + sy * 0.5f) / height));
                    // Pixels are white with only alpha varying, so an Image's colour tints the
                    // shape; four samples that are 1, 1, 0 and 0 give alpha 0.5.
                    pixels[y * width + x] = new Color(1f, 1f, 1f, a / 4f);
                }
            tex.SetPixels(pixels);
            tex.Apply();
            // At 200 pixels per unit with a centred pivot; in UI the Image's rect, not the pixel
            // count, sets the drawn size.
            Sprite s = Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 200f);
            Shapes[key] = s;
            return s;
        }

        internal static float Disc(float x, float y, float cx, float cy, float r)
        {
            // A hard edge that includes the boundary; any smoothing comes from the sub-sampling in
            // Shape.
            return (x - cx) * (x - cx) + (y - cy) * (y - cy) <= r * r ? 1f : 0f;
        }

        static float PillAlpha(float x, float y)
        {
            // Coordinates are scaled to the 50 by 26 pill. Clamping px into 13 to 37 measures the
            // distance to the nearest point on the centre segment, which gives a capsule of radius
            // 12.5 about y 13. For example, px 0.3 clamps to 13 and lies 12.7 away, so it is
            // outside.
            float px = x * 50f, py = y * 26f, r = 12.5f;
            float cx = Mathf.Clamp(px, 13f, 37f);
            return (px - cx) * (px - cx) + (py - 13f) * (py - 13f) <= r * r ? 1f : 0f;
        }

        /// <summary>A reset icon: an open ring with a triangular arrowhead at one end of
        /// its gap.</summary>
        internal static Sprite ResetIcon()
        {
            return Shape("reset", 24, 24, (x, y) =>
            {
                float dx = x - 0.5f, dy = y - 0.5f;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                float ang = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
                // The ring spans radii 0.27 to 0.40, with a gap from 45 to 105 degrees measured
                // anticlockwise from +x with y up.
                bool ring = r > 0.27f && r < 0.40f && !(ang > 45f && ang < 105f);
                // Arrowhead triangle at the gap's edge.
                float ca = Mathf.Cos(Mathf.Deg2Rad * 45f), sa = Mathf.Sin(Mathf.Deg2Rad * 45f);
                float mid = Mathf.Deg2Rad * 80f;
                float cm = Mathf.Cos(mid), sm = Mathf.Sin(mid);
                // Two corners lie on the 45 degree edge at radii 0.19 and 0.48, reaching past both
                // sides of the ring. The tip lies at 80 degrees and radius 0.335, the middle of
                // the ring band, so the head points into the gap.
                bool head = InTriangle(x, y,
                    0.5f + ca * 0.19f, 0.5f + sa * 0.19f,
                    0.5f + ca * 0.48f, 0.5f + sa * 0.48f,
                    0.5f + cm * 0.335f, 0.5f + sm * 0.335f);
                return ring || head ? 1f : 0f;
            });
        }

        static bool InTriangle(float px, float py, float ax, float ay, float bx, float by, float cx, float cy)
        {
            // The three values are edge cross products. A point is inside, or on an edge, when
            // they are not of mixed sign, which holds for either winding of the corners.
            float d1 = (px - bx) * (ay - by) - (ax - bx) * (py - by);
            float d2 = (px - cx) * (by - cy) - (bx - cx) * (py - cy);
            float d3 = (px - ax) * (cy - ay) - (cx - ax) * (py - ay);
            bool neg = d1 < 0f || d2 < 0f || d3 < 0f, pos = d1 > 0f || d2 > 0f || d3 > 0f;
            return !(neg && pos);
        }

        /// <summary>A notification bell: a widening bowl down to a flat base, with the
        /// knob on top and the clapper below.</summary>
        internal static Sprite BellIcon()
        {
            return Shape("bell", 24, 24, (x, y) =>
            {
                // Bell space puts 0 at the top of the sprite; the two discs below use texture y,
                // not ny.
                float ny = 1f - y;   // bell space: y grows downwards
                float half = 0f;
                if (ny > 0.16f && ny < 0.74f)
                    half = 0.13f + 0.22f * ((ny - 0.16f) / 0.58f) * ((ny - 0.16f) / 0.58f) + 0.08f;
                else if (ny >= 0.74f && ny < 0.82f)
                    half = 0.42f;
                bool bowl = Mathf.Abs(x - 0.5f) < half;
                bool clapper = Disc(x, y, 0.5f, 0.89f, 0.07f) > 0f;
                bool knob = Disc(x, y, 0.5f, 0.10f, 0.08f) > 0f;
                return bowl || clapper || knob ? 1f : 0f;
            });
        }

        internal static GameObject ColourControl(RectTransform row, Transform below, Color colour,
            Action<Color> changed)
        {
            // box is null while the panel is closed. Both box and colour are captured, and set
            // stores each pick so a reopened panel starts from the latest colour.
            RectTransform box = null;   // the panel, made on first open
            Button sw = null;
            Action<Color> set = c =>
            {
                colour = c;
                // set only runs from the picker, which opens after a click, so sw is always
                // assigned by then. Its target graphic is the inner fill made by SwatchButton.
                sw.targetGraphic.color = new Color(c.r, c.g, c.b, 1f);
                changed(c);
            };
            sw = SwatchButton(row, colour, () =>
            {
                // A second click closes the panel; otherwise it opens right below the
                // row, after its divider line.
                if (box != null) { Object.DestroyImmediate(box.parent.gameObject); box = null; return; }
                box = Box(below, 40, false);
                // Walks up from row to its ancestor that is a direct child of below, then places
                // the panel after it and after its Line divider. For example, with the setting row
                // at 5 and its line at 6, the panel goes to 7.
                Transform top = row;
                while (top.parent != null && top.parent != below) top = top.parent;
                int at = top.GetSiblingIndex() + 1;
                if (at < below.childCount && below.GetChild(at).name == "Line") at++;
                box.parent.SetSiblingIndex(at);
                ColourPicker(box, colour, set);
            }, 64f);
            Tooltip(sw.gameObject, "Colour", "Click to pick a colour.");
            return sw.gameObject;
        }

        /// <summary>A colour preview that is itself a button, in a dark outline.</summary>
        internal static Button SwatchButton(Transform parent, Color c, Action click,
            float w = 64f, float h = 26f)
        {
            RectTransform r = HubWindow.NewRect(parent, "Swatch");
            HubWindow.Layout(r.gameObject, w, h);
            // The near-black root image forms the 2 px outline and catches clicks over the whole
            // swatch.
            r.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.85f);
            RectTransform fill = HubWindow.NewRect(r, "Colour");
            HubWindow.Stretch(fill, 2f, 2f, 2f, 2f);
            Image img = fill.gameObject.AddComponent<Image>();
            img.color = new Color(c.r, c.g, c.b, 1f);
            Button b = r.gameObject.AddComponent<Button>();
            b.targetGraphic = img;
            ColorBlock cb = b.colors;
            // Tints below 1 multiply the fill's colour, darkening it on hover and further on
            // press.
            cb.highlightedColor = new Color(0.85f, 0.85f, 0.85f, 1f);   // darken on hover
            cb.pressedColor = new Color(0.70f, 0.70f, 0.70f, 1f);
            b.colors = cb;
            if (click != null) b.onClick.AddListener(() => HubWindow.Safe(click));
            return b;
        }

        /// <summary>A colour picker: a hue/saturation wheel, brightness and opacity
        /// sliders, a row of preset tiles and the RRGGBBAA code. Calls back on every change.</summary>
        internal static void ColourPicker(Transform parent, Color colour, Action<Color> picked)
        {
            // h, s, v and a are locals shared by every closure below. Each input updates them and
            // calls send, which rebuilds the colour, refreshes the preview and marker, and calls
            // picked.
            float h, s, v;
            Color.RGBToHSV(colour, out h, out s, out v);
            float a = colour.a;
            // The layout is a 140 px wheel on the left and a 300 px column of preview, sliders,
            // presets and code on the right.
            RectTransform row = Row(parent, 16f, 150f);
            RectTransform wheelRt = HubWindow.NewRect(row, "Wheel");
            HubWindow.Layout(wheelRt.gameObject, 140f, 140f);
            RawImage wheel = wheelRt.gameObject.AddComponent<RawImage>();
            wheel.texture = Wheel();
            RectTransform marker = HubWindow.NewRect(wheelRt, "Marker");
            marker.sizeDelta = new Vector2(10f, 10f);
            marker.gameObject.AddComponent<Image>().color = Color.black;
            marker.GetComponent<Image>().raycastTarget = false;
            RectTransform dot = HubWindow.NewRect(marker, "Dot");
            HubWindow.Stretch(dot, 2f, 2f, 2f, 2f);
            dot.gameObject.AddComponent<Image>().raycastTarget = false;
            RectTransform right = Column(row, 6f, 0);
            ((VerticalLayoutGroup)right.GetComponent<LayoutGroup>()).childForceExpandWidth = false;
            HubWindow.Layout(right.gameObject, 300f, -1f);
            Image preview = Swatch(right, colour, 90f, 24f);
            Slider bright = null;
            Slider opacity = null;

            Action place = () =>
            {
                // Hue runs anticlockwise from +x, matching the wheel texture, and the marker's
                // radius is s times 70, the wheel's half-width. h 0.25 with s 1 puts the marker at
                // (0, 70), the top rim.
                float ang = h * 2f * Mathf.PI;
                marker.anchorMin = marker.anchorMax = new Vector2(0.5f, 0.5f);
                marker.anchoredPosition = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * s * 70f;
            };
            Action send = () =>
            {
                Color rgb = Color.HSVToRGB(h, s, v);
                Color c = new Color(rgb.r, rgb.g, rgb.b, a);
                preview.color = new Color(c.r, c.g, c.b, 1f);
                place();
                picked(c);
            };
            // Only the marker is placed at construction, so building the picker does not call
            // picked.
            place();

            Action<BaseEventData> onWheel = ev =>
            {
                PointerEventData pe = ev as PointerEventData;
                if (pe == null) return;
                Vector2 local;
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(wheelRt, pe.position,
                    pe.pressEventCamera ?? pe.enterEventCamera, out local)) return;
                // The point is scaled so the centre is 0 and the rim is 1. In a 140 px wheel, a
                // point 35 px right of centre gives (0.5, 0), so h is 0 and s is 0.5. Up to 1.05
                // is accepted so clicks just past the rim pick full saturation.
                Vector2 at = (local - wheelRt.rect.center) / (wheelRt.rect.width / 2f);
                if (at.magnitude > 1.05f) return;
                h = Mathf.Repeat(Mathf.Atan2(at.y, at.x) / (Mathf.PI * 2f), 1f);
                s = Mathf.Clamp01(at.magnitude);
                // With brightness near zero every hue looks black, so picking on the wheel lifts v
                // to 1 and moves the slider without firing it.
                if (v < 0.05f)
                {
                    v = 1f;
                    bright?.SetValueWithoutNotify(v);
                }
                // Safe receives the send variable's value when this runs, which is the version
                // with the code update.
                HubWindow.Safe(send);
            };
            EventTrigger trigger = wheelRt.gameObject.AddComponent<EventTrigger>();
            // Both press and drag pick, so dragging across the wheel updates the colour
            // continuously.
            foreach (EventTriggerType type in new[] { EventTriggerType.PointerDown, EventTriggerType.Drag })
            {
                EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
                entry.callback.AddListener(ev => onWheel(ev));
                trigger.triggers.Add(entry);
            }

            RectTransform brightRow = Row(right, 8f, 26f);
            Text(brightRow, "Brightness", 15, Muted, false, 90f);
            // The readout shows a percentage, so 0.456 reads 46%. Slider returns null without a
            // template, hence the null-conditional calls on bright and opacity.
            bright = Slider(brightRow, 0f, 1f, false, v, x => { v = x; send(); }, 150f,
                x => Mathf.RoundToInt(x * 100f) + "%");

            RectTransform opacityRow = Row(right, 8f, 26f);
            Text(opacityRow, "Opacity", 15, Muted, false, 90f);
            opacity = Slider(opacityRow, 0f, 1f, false, a, x => { a = x; send(); }, 150f,
                x => Mathf.RoundToInt(x * 100f) + "%");

            RectTransform presetRow = Row(right, 4f, 26f);
            foreach (Color preset in Presets)
            {
                Button tile = Tile(presetRow, null, false, () =>
                {
                    // A preset replaces all four values, alpha included; the first preset carries
                    // alpha 0.9, while its tile shows the colour opaque.
                    Color.RGBToHSV(preset, out h, out s, out v);
                    a = preset.a;
                    bright?.SetValueWithoutNotify(v);
                    opacity?.SetValueWithoutNotify(a);
                    send();
                }, 24f);
                tile.transform.Find("Back").GetComponent<Image>().color = new Color(preset.r, preset.g, preset.b, 1f);
            }

            RectTransform codeRow = Row(right, 8f, 32f);
            Text(codeRow, "Code", 15, Muted, false, 90f);
            TMP_InputField code = null;
            // The box shows RRGGBBAA. When editing ends, any leading '#' is removed and one is
            // added back, so "ff8000" and "#ff8000" both parse, and six digits give alpha 1. Text
            // that fails to parse changes nothing.
            code = Input(codeRow, ColorUtility.ToHtmlStringRGBA(colour), null, val =>
            {
                Color parsed;
                if (ColorUtility.TryParseHtmlString("#" + val.Trim().TrimStart('#'), out parsed))
                {
                    Color.RGBToHSV(parsed, out h, out s, out v);
                    a = parsed.a;
                    bright?.SetValueWithoutNotify(v);
                    opacity?.SetValueWithoutNotify(a);
                    send();
                }
            }, 130f, "");

            // send is wrapped last so every handler also rewrites the code box. The lambdas above
            // capture the variable, not its value, so they call this wrapped version, and
            // SetTextWithoutNotify keeps the box from firing itself.
            Action baseSend = send;
            send = () =>
            {
                baseSend();
                Color rgb = Color.HSVToRGB(h, s, v);
                code?.SetTextWithoutNotify(ColorUtility.ToHtmlStringRGBA(new Color(rgb.r, rgb.g, rgb.b, a)));
            };
        }

        /// <summary>The cached hue/saturation wheel texture.</summary>
        static Texture2D _wheel;

        static Texture2D Wheel()
        {
            // The texture is built once, at 128 by 128, and shared by every picker.
            if (_wheel != null) return _wheel;
            Texture2D t = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            t.hideFlags = HideFlags.HideAndDontSave;
            t.wrapMode = TextureWrapMode.Clamp;
            _wheel = t;
            Color[] pixels = new Color[128 * 128];
            float mid = 63.5f;
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                {
                    // The centre sits at 63.5, between the middle pixels, so distance is 1 at the
                    // rim. Hue comes from the angle and saturation from the distance, with value
                    // fixed at 1.
                    float dx = (x - mid) / mid, dy = (y - mid) / mid;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    float ang = Mathf.Repeat(Mathf.Atan2(dy, dx) / (Mathf.PI * 2f), 1f);
                    Color c = Color.HSVToRGB(ang, Mathf.Clamp01(dist), 1f);
                    // The alpha ramp gives a one-pixel soft rim: at distance 1 it is 0.5, and
                    // about one pixel further out, at 1 + 1/63.5, it reaches 0.
                    c.a = Mathf.Clamp01((1f - dist) * mid + 0.5f);
                    pixels[y * 128 + x] = c;
                }
            _wheel.SetPixels(pixels);
            _wheel.Apply();
            return _wheel;
        }

        /// <summary>
        /// Seven preset colours, one tile each in the preset row; only the first is less than fully
        /// opaque.
        /// </summary>
        static readonly Color[] Presets =
        {
            new Color(0f, 0f, 0f, 0.9f), new Color(0.94f, 0.88f, 0.75f, 1f),
            Color.white, new Color(1f, 0.78f, 0.25f, 1f), new Color(0.85f, 0.2f, 0.15f, 1f),
            new Color(0.35f, 0.75f, 0.35f, 1f), new Color(0.35f, 0.6f, 0.95f, 1f)
        };
    }
}
