/*
 * Checks HubKit, the UI builders the hub window uses. These cover setting rows with shortened
 * descriptions, toggles and dropdowns, a row of choice buttons, a colour swatch that opens a
 * picker, and generated sprites cached by key. Each test builds on an empty page made with
 * HubWindow.NewRect, then reads back the TextMeshPro labels and Unity UI controls the builders
 * leave. When HubWindow holds no game control to copy, Toggle and Dropdown build plain buttons
 * instead, and setting HubWindow._toggleT supplies one.
 */
using System.Collections.Generic;
using System.Linq;
using RensaNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PritaDor.Tests
{
    public class KitTests : Game
    {
        /// <summary>
        /// Every call makes a fresh root and page, so a test starts with no children.
        /// </summary>
        private Transform Page()
        {
            return HubWindow.NewRect(Make("Root").transform, "Page");
        }

        /// <summary>
        /// Button labels are found as the first text under the component, inactive ones included.
        /// </summary>
        private static string Label(Component c)
        {
            return c.GetComponentInChildren<TMP_Text>(true).text;
        }

        [Fact]
        public void SettingRowShowsTheFirstSentenceCutAt110()
        {
            Transform page = Page();
            // The first sentence is 121 characters, over the cap.
            string longOne = new string('a', 120) + ". More.";
            HubKit.SettingRow(page, "One", "Sets speed. Higher is faster");
            HubKit.SettingRow(page, "Two", ". Starts with a stop. Then more");
            HubKit.SettingRow(page, "Three", longOne);
            // Texts come in build order, title then description per row. One keeps text up to its
            // first full stop. Two, which opens with a stop, is kept whole. Three is cut to 107
            // letters plus three dots, 110 in all.
            string[] subs = page.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
            Assert.Equal(new[] { "One", "Sets speed.", "Two", ". Starts with a stop. Then more", "Three",
                new string('a', 107) + "..." }, subs);
        }

        [Fact]
        public void WithoutTheGamesControlsToggleAndDropdownFallBackToButtons()
        {
            Transform page = Page();
            var got = new List<object>();
            // Both return null when there is no game control to copy; the fallback buttons they
            // build are found on the page instead.
            Assert.Null(HubKit.Toggle(page, true, on => got.Add(on)));
            Assert.Null(HubKit.Dropdown(page, new List<string> { "a", "b" }, 1, i => got.Add(i)));
            Button[] buttons = page.GetComponentsInChildren<Button>();
            Assert.Equal("On", Label(buttons[0]));
            // Clicking the toggle button turns On to Off and reports false; clicking the dropdown
            // button moves from option 1 to option 0, label a, and reports 0.
            buttons[0].onClick.Invoke();
            buttons[1].onClick.Invoke();
            Assert.Equal("Off", Label(buttons[0]));
            Assert.Equal("a", Label(buttons[1]));
            Assert.Equal(new object[] { false, 0 }, got);
        }

        [Fact]
        public void ToggleRecentresTheGamesStretchedPartsAtTheirSizeCappedAt24()
        {
            // Gives HubWindow a game toggle of 40 by 20 whose Background stretches over all of it.
            RectTransform game = HubWindow.NewRect(Make("Game").transform, "Toggle");
            game.sizeDelta = new Vector2(40f, 20f);
            RectTransform background = HubWindow.NewRect(game, "Background");
            background.anchorMin = Vector2.zero;
            background.anchorMax = Vector2.one;
            HubWindow._toggleT = game.gameObject.AddComponent<Toggle>();
            // The copy's first child is that stretched part, re-centred at the toggle's size with
            // each side capped at 24: width 40 becomes 24 and height 20 stays 20.
            Rect r = ((RectTransform)HubKit.Toggle(Page(), true, on => { }).transform.GetChild(0)).rect;
            Assert.Equal(new[] { 24f, 20f }, new[] { r.width, r.height });
        }

        [Fact]
        public void ChoicesLeaveOnlyTheChosenButtonDisabled()
        {
            int chosen = -1;
            // The starting choice, 0, is the one disabled button, so it cannot be chosen again.
            RectTransform row = HubKit.Choices(Page(), new List<string> { "a", "b", "c" }, 0, i => chosen = i);
            Button[] buttons = row.GetComponentsInChildren<Button>();
            Assert.Equal(new[] { false, true, true }, buttons.Select(b => b.interactable));
            // Clicking c reports 2 and moves the disabled state onto it.
            buttons[2].onClick.Invoke();
            Assert.Equal(2, chosen);
            Assert.Equal(new[] { true, true, false }, buttons.Select(b => b.interactable));
        }

        [Fact]
        public void ColourControlOpensAPickerWhoseCodeBoxSetsTheColour()
        {
            Load();
            Make("Settings").AddComponent<Settings>();
            Transform page = Page();
            var picked = new List<Color>();
            // SettingRow returns the row's controls area, which is where ColourControl puts the
            // swatch; the picker itself goes on the page.
            RectTransform controls = HubKit.SettingRow(page, "Colour", "");
            Button swatch = HubKit.ColourControl(controls, page, Color.white, c => picked.Add(c)).GetComponent<Button>();
            swatch.onClick.Invoke();
            // The picker goes right after the row and its divider line.
            Assert.Equal(3, page.childCount);
            // The code box starts at the current colour as eight RGBA hex digits.
            TMP_InputField code = page.GetChild(2).GetComponentInChildren<TMP_InputField>();
            Assert.Equal("FFFFFFFF", code.text);
            // Surrounding spaces and the # are dropped and the colour is taken. The unreadable
            // text after it is ignored, so one colour is reported and the box keeps 336699CC.
            code.onEndEdit.Invoke(" #336699CC ");
            code.onEndEdit.Invoke("not a colour");
            Assert.Equal("336699CC", ColorUtility.ToHtmlStringRGBA(picked.Single()));
            Assert.Equal("336699CC", code.text);
            // A second click on the swatch closes the picker.
            swatch.onClick.Invoke();
            Assert.Equal(2, page.childCount);
        }

        [Fact]
        public void ShapesAreCachedByKey()
        {
            // The same key returns the cached sprite even though the size and fill differ; a new
            // key builds a new sprite.
            Sprite first = HubKit.Shape("test-key", 10, 10, (x, y) => 1f);
            Assert.Same(first, HubKit.Shape("test-key", 20, 20, (x, y) => 0f));
            Assert.NotSame(first, HubKit.Shape("other-key", 10, 10, (x, y) => 1f));
        }
    }
}
