/*
 * Checks the shared mod hub, a list of dictionary entries stored in the AppDomain under
 * Hub.ListKey so that separate copies of the code loaded together can see one another. Register
 * goes through the real Hub.Register path. Other writes the keys another copy would leave straight
 * into the list. The tests then read Leader, Mods, Open and Unregister against the entries these
 * leave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using RensaNor;
using Xunit;

namespace PritaDor.Tests
{
    public class HubTests : Game
    {
        static readonly ManualLogSource Log = new ManualLogSource("Test");

        /// <summary>
        /// Each id gets its own config file; the false argument tells BepInEx's ConfigFile not to
        /// save the file on creation.
        /// </summary>
        static void Register(string id, string name)
        {
            Hub.Register(id, name, "1.0", new ConfigFile(id + ".cfg", false), Log, null);
        }

        /// <summary>Another copy's entry, as that copy's Register leaves it, counting its calls.</summary>
        static Dictionary<string, object> Other(string id, int hubVersion, bool canDraw, Action changed = null)
        {
            // Only the keys the hub reads are set: hubVersion and canDraw choose the leader, and
            // changed is the callback the hub invokes when the list changes.
            var entry = new Dictionary<string, object> {
                { "id", id }, { "name", id }, { "hubVersion", hubVersion }, { "canDraw", canDraw }, { "changed", changed } };
            // Adding straight to the list runs no changed callback, unlike Register.
            Hub.Entries().Add(entry);
            return entry;
        }

        [Fact]
        public void RegisterAddsToTheSharedListAndReplacesTheSameId()
        {
            Register("mod.a", "A");
            // Reads the list straight from the AppDomain, so the check covers the slot other
            // copies would see, not only Hub.Entries.
            var shared = (List<Dictionary<string, object>>)AppDomain.CurrentDomain.GetData(Hub.ListKey);
            Dictionary<string, object> first = shared.Single();
            Register("mod.a", "A again");
            Assert.Equal("A again", Hub.Get<string>(shared.Single(), "name"));
            // Re-registering puts a new dictionary in place of the old one rather than editing it,
            // so one entry remains.
            Assert.NotSame(first, shared.Single());
            // Each Register logs the count line, and each time the list holds one mod, so two
            // lines match.
            Assert.Equal(2, Lines("(1 of Evbetra's mods in the hub; drawn by none).").Length);
        }

        [Fact]
        public void LeaderIsTheHighestHubVersionThenTheLowestId()
        {
            // Trace: B has the top version, 17, but cannot draw, so it is skipped; z and y tie at
            // 16 and y wins as the lower id; a at 15 loses.
            Other("z", 16, true);
            Other("a", 15, true);
            Other("B", 17, false);
            Other("y", 16, true);
            Assert.Equal("y", Hub.Get<string>(Hub.Leader(), "id"));
            Hub.Entries().Clear();
            Other("b", 15, false);
            // With no entry able to draw, Leader returns null.
            Assert.Null(Hub.Leader());
        }

        [Fact]
        public void EveryEntryRemovedOnesTooIsToldOfAChange()
        {
            // told counts the other entry's calls, and toldOld counts the calls to the mod.a entry
            // that Register replaces.
            int told = 0, toldOld = 0;
            Other("other", 16, false, () => told++);
            Other("mod.a", 16, false, () => toldOld++);
            // Register notifies every entry, the replaced mod.a one included, so both counters
            // reach 1.
            Register("mod.a", "A");
            Assert.Equal(1, told);
            Assert.Equal(1, toldOld);
            // Unregister takes out this copy's mod.a entry and notifies the one left, so told
            // reaches 2 and toldOld stays 1.
            Hub.Unregister();
            Assert.Equal(2, told);
            Assert.Equal("other", Hub.Get<string>(Hub.Entries().Single(), "id"));
        }

        [Fact]
        public void OpenGoesThroughTheSharedHook()
        {
            // With nothing stored under Hub.OpenKey, Open has no hook to call and returns false.
            Assert.False(Hub.Open("mod.a"));
            string asked = null;
            // Any copy can store an Action taking id and section under OpenKey, and Open passes
            // its arguments to it.
            AppDomain.CurrentDomain.SetData(Hub.OpenKey, (Action<string, string>)((id, section) => asked = id + "/" + section));
            try
            {
                Assert.True(Hub.Open("mod.a", "General"));
                Assert.Equal("mod.a/General", asked);
            }
            finally { AppDomain.CurrentDomain.SetData(Hub.OpenKey, null); }
        }

        [Fact]
        public void ModsAreSortedByNameIgnoringCase()
        {
            Other("beta", 16, false);
            Other("Alpha", 16, false);
            Other("charlie", 16, false);
            // Mods orders entries by name regardless of case: Alpha, beta, charlie.
            Assert.Equal(new[] { "Alpha", "beta", "charlie" }, Hub.Mods().Select(e => Hub.Get<string>(e, "name")));
        }
    }
}
