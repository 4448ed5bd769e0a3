/*
 * Keeps a list of registered mods in AppDomain data, so copies of this class in other assemblies
 * share one list. Register replaces any entry with the same id and adds a dictionary that carries
 * this copy's Check as its "changed" callback. Notify then runs every entry's callback, so each
 * copy asks Leader whether it is the drawing copy and switches its window through Host. Unregister
 * removes our entry, switches the window off, and notifies the rest so another copy can take over.
 * Entries are string-keyed dictionaries, so copies can read each other without sharing types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace RensaNor
{
    // Shared mod hub: each mod registers an entry in an AppDomain-wide list; among the entries
    // that can draw the window, the one chosen by Leader() hosts it.
    internal static partial class Hub
    {
        /// <summary>
        /// Stored in each entry; Leader prefers the highest, so a copy with a newer hub takes the
        /// drawing over from an older one.
        /// </summary>
        internal const int HubVersion = 16;
        internal const string ListKey = "Evbetra.ModHub.1";   // AppDomain data: the entry dictionaries
        /// <summary>
        /// AppDomain slot that holds an Action&lt;string, string&gt; hook, which Open reads.
        /// </summary>
        internal const string OpenKey = "Evbetra.ModHub.Open";

        internal static ManualLogSource Log;

        // The window's on/off switch. True: show the window. False: hide it.
        internal static Action<bool> Host;
        /// <summary>
        /// Last state passed to Host; SetHosting compares against it so Host is only called on a
        /// real change.
        /// </summary>
        internal static bool Hosting { get; private set; }

        private static Action _changeListener;
        /// <summary>
        /// Compared by reference in Check, so only this exact dictionary counts as ours.
        /// </summary>
        private static Dictionary<string, object> _mine;           // our entry, once Register ran
        private static Func<Dictionary<string, object>, bool> _runsHere;
        private static Func<Dictionary<string, object>, int> _versionNumber;
        private static Func<Dictionary<string, object>, string> _entryText;
        private static Func<Dictionary<string, object>, string> _versionText;

        // Asks the window to open a mod's page through the hook stored in AppDomain data.
        // Nothing registered: false.
        internal static bool Open(string id, string section = null)
        {
            // The `as` cast gives null both when the slot is empty and when it holds another type,
            // and either way Open returns false.
            Action<string, string> hook = AppDomain.CurrentDomain.GetData(OpenKey) as Action<string, string>;
            if (hook == null) return false;
            hook(id, section);
            return true;
        }

        internal static List<Dictionary<string, object>> Entries()
        {
            List<Dictionary<string, object>> list = AppDomain.CurrentDomain.GetData(ListKey) as List<Dictionary<string, object>>;
            // The first caller creates and stores the list; later callers get that same instance,
            // so changes through it are seen by every copy.
            if (list == null) { list = new List<Dictionary<string, object>>(); AppDomain.CurrentDomain.SetData(ListKey, list); }
            return list;
        }

        // ─── registration (each mod, at load) ───────────────────────────────

        internal static void Register(string id, string name, string version, ConfigFile config, ManualLogSource log, Harmony harmony,
            Func<ConfigEntryBase, object, float> rows = null, Action<object> page = null, Func<string, object, bool> full = null)
        {
            Log = log;
            try
            {
                Type windowType = typeof(Hub).Assembly.GetType("RensaNor.HubWindow");
                bool canDraw = false;
                if (windowType != null && harmony != null)
                {
                    MethodInfo installer = windowType.GetMethod("Install", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    // canDraw is true only when this assembly has RensaNor.HubWindow and its
                    // Install method returns true for the given Harmony.
                    canDraw = installer != null && (bool)installer.Invoke(null, new object[] { harmony });
                }
                List<Dictionary<string, object>> entries = Entries();
                // Drops earlier entries with this id, so each id appears once; the removed ones
                // are still passed to Notify, so their owners can switch off.
                List<Dictionary<string, object>> gone = entries.Where(delegate (Dictionary<string, object> e) { return Get<string>(e, "id") == id; }).ToList();
                foreach (Dictionary<string, object> e in gone) entries.Remove(e);
                _mine = new Dictionary<string, object> {
                    { "id", id }, { "name", name }, { "version", version }, { "config", config },
                    { "hubVersion", HubVersion }, { "canDraw", canDraw }, { "changed", (Action)Check },
                    { "rows", rows }, { "page", page }, { "full", full }
                };
                entries.Add(_mine);
                // Runs after the Add, so every callback sees the list with our entry in it.
                Notify(gone);
                if (log != null) log.LogInfo(string.Format("Mod hub: {0} added ({1} of Evbetra's mods in the hub; drawn by {2}).", name, entries.Count, Get<string>(Leader(), "name") ?? "none"));
            }
            catch (Exception e) { if (log != null) log.LogWarning(string.Format("Mod hub: could not add {0}: {1}", name, e.Message)); }
        }

        internal static void Unregister()
        {
            try
            {
                // Clearing _mine makes any later Check from another copy's Notify give false.
                if (_mine != null) { Entries().Remove(_mine); _mine = null; }
                SetHosting(false);
                Notify(null);
            }
            catch (Exception e) { if (Log != null) Log.LogWarning(string.Format("Mod hub: cleanup failed: {0}", e.Message)); }
        }

        // The drawing copy: among entries that can draw, the highest hub version wins,
        // then the lowest id.
        internal static Dictionary<string, object> Leader()
        {
            // Only entries with canDraw count. Given ids "b" and "a" at hub version 16, "a" wins,
            // but a version 17 entry beats both. If nothing can draw, the result is null.
            return Entries().Where(delegate (Dictionary<string, object> e) { return Get<bool>(e, "canDraw"); })
                .OrderByDescending(delegate (Dictionary<string, object> e) { return Get<int>(e, "hubVersion"); })
                .ThenBy(delegate (Dictionary<string, object> e) { return Get<string>(e, "id"); }, StringComparer.Ordinal)
                .FirstOrDefault();
        }

        // All entries by name
        internal static List<Dictionary<string, object>> Mods()
        {
            return Entries().OrderBy(delegate (Dictionary<string, object> e) { return Get<string>(e, "name"); }, StringComparer.OrdinalIgnoreCase).ToList();
        }

        // Running here = our entry is the drawing copy.
        private static void Check()
        {
            SetHosting(_mine != null && ReferenceEquals(Leader(), _mine));
        }

        private static void SetHosting(bool on)
        {
            // Returns early, so Host is never called twice with the same value.
            if (Hosting == on) return;
            Hosting = on;
            try { if (Host != null) Host(on); }
            catch (Exception e) { if (Log != null) Log.LogWarning(string.Format("Mod hub: switching the window {0} failed: {1}", on ? "on" : "off", e.Message)); }
        }

        private static void Notify(IEnumerable<Dictionary<string, object>> removed)
        {
            // The loop runs over a copy of the list, so a callback that changes the shared list
            // does not disturb it.
            List<Dictionary<string, object>> all = Entries().ToList();
            if (removed != null) all.AddRange(removed);
            foreach (Dictionary<string, object> e in all)
            {
                // Each callback runs in its own try, so one failing entry does not stop the others
                // from checking in.
                try { Action changed = Get<Action>(e, "changed"); if (changed != null) changed(); }
                catch (Exception exc) { if (Log != null) Log.LogWarning(string.Format("Mod hub: {0} could not check in: {1}", Get<string>(e, "name"), exc.Message)); }
            }
        }
    }
}
