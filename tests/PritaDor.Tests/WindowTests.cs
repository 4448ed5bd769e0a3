/*
 * Checks the Mods tab the hub adds to the game's Settings dialog through a Harmony postfix on
 * Settings.Awake. The tab shows a child window named Mods that lists the registered mods and
 * builds a row per config setting, picking a control by setting type. The window follows the hub:
 * when another entry leads, a change call removes the tab and window, and they come back once it
 * is gone. Mod writes entries as another copy would, optionally offering a page, full or rows
 * callback that takes over drawing. Hub.Open picks the mod and section shown, whether it is called
 * before or after the dialog exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using RensaNor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PritaDor.Tests
{
    public class WindowTests : Game
    {
        /// <summary>
        /// The dialog most recently opened, which Tab and Window search.
        /// </summary>
        private Settings _dialog;

        private Settings OpenSettings()
        {
            return _dialog = Make("Settings").AddComponent<Settings>();
        }

        private Button Tab(string label)
        {
            // Finds a button by its label, inactive ones included; the result is null when no
            // button has that text.
            return _dialog.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.GetComponentInChildren<TMP_Text>(true).text == label);
        }

        private Transform Window()
        {
            // Find gives null once the window has been removed.
            return _dialog.transform.Find("Mods");
        }

        private string[] Texts()
        {
            // Only active texts are returned, in hierarchy order, with empty labels dropped.
            return Window().GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => t != "").ToArray();
        }

        /// <summary>Another copy's entry, as its own Register would leave it.</summary>
        private static Dictionary<string, object> Mod(string id, ConfigFile config, string key = null, object callback = null)
        {
            // hubVersion 1 and canDraw false keep this entry from leading, so the loaded plugin
            // still draws the window.
            var entry = new Dictionary<string, object> {
                { "id", id }, { "name", id }, { "version", "2.0" }, { "config", config }, { "hubVersion", 1 }, { "canDraw", false } };
            // key names the drawing hook this entry offers, with callback as its value.
            if (key != null) entry[key] = callback;
            Hub.Entries().Add(entry);
            return entry;
        }

        [Fact]
        public void InstallPatchesTheDialogAndLetsTheCopyDraw()
        {
            Load();
            // Loading sets canDraw on this copy's entry and installs the Awake postfix once.
            Assert.True(Hub.Get<bool>(Hub.Entries().Single(), "canDraw"));
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Settings), "Awake")).Postfixes);
            OpenSettings();
            // HubKit.Ready becomes true once a Settings dialog has been opened.
            Assert.True(HubKit.Ready());
        }

        [Fact]
        public void ModsTabShowsTheWindowAndGoesWithTheHost()
        {
            Load();
            OpenSettings();
            Button mods = Tab("Mods");
            // The Mods tab sits alongside the game's own tabs.
            Assert.Same(Tab("Gameplay").transform.parent, mods.transform.parent);
            mods.onClick.Invoke();
            Assert.True(Window().gameObject.activeSelf);
            // Picking another tab hides the window.
            Tab("Audio").onClick.Invoke();
            Assert.False(Window().gameObject.activeSelf);

            // changed is how the hub notifies this copy; calling it directly makes the copy check
            // who leads.
            Action changed = Hub.Get<Action>(Hub.Entries().Single(), "changed");
            // a.newer has a higher hubVersion and can draw, so it leads and this copy removes its
            // tab and window.
            var outranking = new Dictionary<string, object> { { "id", "a.newer" }, { "hubVersion", Hub.HubVersion + 1 }, { "canDraw", true } };
            Hub.Entries().Add(outranking);
            changed();
            Assert.Null(Tab("Mods"));
            Assert.Null(Window());
            // With a.newer gone, this copy leads again and rebuilds the tab.
            Hub.Entries().Remove(outranking);
            changed();
            Assert.NotNull(Tab("Mods"));
        }

        [Fact]
        public void PageShowsARowPerSettingThatChangesAndResets()
        {
            Plugin plugin = Load();
            OpenSettings();
            Tab("Mods").onClick.Invoke();
            // The texts are, in order: header, mod name with version, then the setting's title and
            // the first sentence of its description.
            Assert.Equal(new[] { "Melmeria's Cross Beams", "Melmeria's Cross Beams  1.0.5", "Enabled",
                "Lets an angled beam snap where it crosses another beam of the same kind." }, Texts());
            ConfigEntry<bool> enabled = plugin.Config.Bind("General", "Enabled", true, "");
            // Turning the toggle off writes straight to the config entry.
            Window().GetComponentInChildren<Toggle>().isOn = false;
            Assert.False(enabled.Value);

            TMP_Text title = Window().GetComponentsInChildren<TMP_Text>().First(t => t.text == "Enabled");
            // Hovering the title fills the last text with the full description, which runs past
            // the row's first sentence.
            title.GetComponent<EventTrigger>().OnPointerEnter(new PointerEventData());
            Assert.Contains("Enabled: Lets an angled beam snap where it crosses another beam of the same kind. A real", Texts().Last());

            // The Icon button resets the setting to its default, true, and the toggle follows.
            Window().GetComponentsInChildren<Button>().Single(b => b.name == "Icon").onClick.Invoke();
            Assert.True(enabled.Value);
            Assert.True(Window().GetComponentInChildren<Toggle>().isOn);
        }

        private enum Size { Small, Large }

        [Fact]
        public void EachSettingTypeGetsItsControl()
        {
            Load();
            var config = new ConfigFile("other.cfg", false);
            // One setting of each kind: enum, listed string, ranged int, colour and float.
            ConfigEntry<Size> size = config.Bind("A", "Size", Size.Small);
            ConfigEntry<string> word = config.Bind("A", "Word", "one", new ConfigDescription("", new AcceptableValueList<string>("one", "two")));
            ConfigEntry<int> count = config.Bind("A", "Count", 3, new ConfigDescription("", new AcceptableValueRange<int>(0, 10)));
            ConfigEntry<Color> colour = config.Bind("A", "Colour", Color.white);
            ConfigEntry<float> speed = config.Bind("A", "Speed", 1.5f);
            Mod("b.other", config);
            OpenSettings();
            // Opening by id shows b.other's page without clicking the tab.
            Hub.Open("b.other");

            TMP_Dropdown[] drops = Window().GetComponentsInChildren<TMP_Dropdown>();
            // Dropdowns come in bind order; index 1 is Large for the enum and two for the list.
            drops[0].value = 1;
            drops[1].value = 1;
            Assert.Equal(Size.Large, size.Value);
            Assert.Equal("two", word.Value);
            Slider slider = Window().GetComponentInChildren<Slider>();
            // The ranged int gets a slider, and 7.6 is stored as 8.
            slider.value = 7.6f;
            Assert.Equal(8, count.Value);
            Assert.NotNull(Window().GetComponentsInChildren<Button>().Single(b => b.name == "Swatch"));
            TMP_InputField box = Window().GetComponentInChildren<TMP_InputField>();
            // The float gets a text box showing its value; 2.25 is accepted, and fast is rejected,
            // leaving 2.25.
            Assert.Equal("1.5", box.text);
            box.onEndEdit.Invoke("2.25");
            Assert.Equal(2.25f, speed.Value);
            box.onEndEdit.Invoke("fast");
            Assert.Equal(2.25f, speed.Value);
        }

        [Fact]
        public void ModsOwnDrawingIsUsed()
        {
            Load();
            var config = new ConfigFile("other.cfg", false);
            config.Bind("A", "One", 1, "First.");
            config.Bind("A", "Two", 2, "Second.");
            var seen = new List<string>();
            // page is handed the whole mod page. full is handed each section and returns true.
            // rows returns 30 for One, which then gets no default row, and 0 for Two, which keeps
            // its row.
            Mod("c.page", config, "page", (Action<object>)(content => seen.Add("page")));
            Mod("d.full", config, "full", (Func<string, object, bool>)((section, content) => { seen.Add("full " + section); return true; }));
            Mod("e.rows", config, "rows", (Func<ConfigEntryBase, object, float>)((entry, content) => entry.Definition.Key == "One" ? 30f : 0f));
            OpenSettings();
            Hub.Open("c.page");
            Hub.Open("d.full");
            // page was called once, and full was called with section A.
            Assert.Equal(new[] { "page", "full A" }, seen);
            Assert.DoesNotContain("One", Texts());
            Hub.Open("e.rows");
            Assert.DoesNotContain("One", Texts());
            Assert.Contains("Two", Texts());
        }

        [Fact]
        public void OpenShowsThatModAtThatSection()
        {
            Load();
            var config = new ConfigFile("other.cfg", false);
            config.Bind("Alpha", "First", 1, "In alpha.");
            config.Bind("Beta", "Second", 2, "In beta.");
            Mod("f.other", config);
            // An Open made before the dialog exists still applies: clicking the tab shows f.other
            // at Beta.
            Hub.Open("f.other", "Beta");
            OpenSettings();
            Tab("Mods").onClick.Invoke();
            Assert.Contains("Second", Texts());
            // Open with no section shows this plugin's own page.
            Hub.Open(Plugin.Guid);
            Assert.Contains("Enabled", Texts());
            // Asking for Alpha shows only that section's settings.
            Hub.Open("f.other", "Alpha");
            Assert.Contains("First", Texts());
            Assert.DoesNotContain("Second", Texts());
        }
    }
}
