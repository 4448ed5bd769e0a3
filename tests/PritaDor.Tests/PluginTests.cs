/*
 * Checks the plugin's prefix on the game's Player.IsOverlappingOtherPiece. Loading binds one
 * Enabled setting, joins the hub and installs the prefix. Overlaps asks the patched check about a
 * ghost at a given angle against a piece made by Beam. The prefix lets an angled beam of the same
 * name through where it crosses the placed one, while pieces whose snap points coincide are still
 * refused. When the setting is off, when the check fails, or after unloading, the game's own
 * answer stands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RensaNor;
using UnityEngine;
using Xunit;

namespace PritaDor.Tests
{
    public class PluginTests : Game
    {
        /// <summary>
        /// The patched game method, looked up by name with Harmony's AccessTools.
        /// </summary>
        static readonly MethodInfo Overlap = AccessTools.Method(typeof(Player), "IsOverlappingOtherPiece");

        /// <summary>
        /// Harmony's GetPatchInfo gives null for a method that was never patched, which counts as 0
        /// prefixes.
        /// </summary>
        static int Prefixes()
        {
            Patches info = Harmony.GetPatchInfo(Overlap);
            return info == null ? 0 : info.Prefixes.Count;
        }

        [Fact]
        public void LoadBindsEnabledJoinsTheHubAndPatches()
        {
            Plugin plugin = Load();
            // Single: Enabled is the plugin's only setting, and it defaults to true.
            var enabled = plugin.Config.Single();
            Assert.Equal("General/Enabled", enabled.Key.Section + "/" + enabled.Key.Key);
            Assert.Equal(true, enabled.Value.DefaultValue);
            Assert.Equal(Plugin.Guid, Hub.Get<string>(Hub.Entries().Single(), "id"));
            // Loading patches the method exactly once.
            Assert.Equal(1, Prefixes());
            Assert.Single(Lines("[Info:Melmeria's Cross Beams] [PritaDor] Melmeria's Cross Beams 1.0.5 loaded"));
        }

        [Fact]
        public void CrossingBeamCanBePlaced()
        {
            Load();
            // A same-name beam turned 45 degrees against the placed one is not an overlap, so it
            // can be placed.
            Assert.False(Overlaps(45f, Beam("wood_beam(Clone)", 0f)));
        }

        [Fact]
        public void RealDuplicateIsRefused()
        {
            Load();
            // Turned 0 or 180 degrees, the ghost is refused like a real duplicate.
            Assert.True(Overlaps(0f, Beam("wood_beam(Clone)", 0f)));
            Assert.True(Overlaps(180f, Beam("wood_beam(Clone)", 0f)));
            Assert.True(Overlaps(45f, Beam("wood_beam(Clone)", 0f, bare: true)));
        }

        [Fact]
        public void OnlyPiecesThroughAllThreeGatesAreCompared()
        {
            Load();
            // A bare piece is refused whenever it is compared.
            Assert.True(Overlaps(0f, Beam("wood_beam(Clone)", 0f, 0.049f, bare: true)));
            // Gates traced: with the third Beam argument at 0.049 the piece is compared and
            // refused, but at 0.05 it is not. With allowRotated, a 10 degree turn is compared and
            // an 11 degree turn is not. beam_wood differs in name, so it is never compared.
            Assert.False(Overlaps(0f, Beam("wood_beam(Clone)", 0f, 0.05f, bare: true)));
            Assert.True(Overlaps(10f, Beam("wood_beam(Clone)", 0f, bare: true), allowRotated: true));
            Assert.False(Overlaps(11f, Beam("wood_beam(Clone)", 0f, bare: true), allowRotated: true));
            Assert.False(Overlaps(0f, Beam("beam_wood(Clone)", 0f, bare: true)));
        }

        [Fact]
        public void SwitchedOffLeavesTheGamesCheck()
        {
            Plugin plugin = Load();
            // BepInEx's Bind returns the existing entry for the same section and key, so this
            // switches the loaded plugin off.
            plugin.Config.Bind("General", "Enabled", true, "").Value = false;
            Assert.True(Overlaps(45f, Beam("wood_beam(Clone)", 0f)));
        }

        /// <summary>
        /// Used as a Harmony prefix on GetSnapPoints, so the plugin's check throws.
        /// </summary>
        static void Fail(List<Transform> points)
        {
            throw new InvalidOperationException("snap points gone");
        }

        [Fact]
        public void FailingCheckWarnsOnceAndLeavesTheGamesCheck()
        {
            Load();
            // The patch uses its own Harmony id so that finally removes only this patch.
            Harmony breaker = new Harmony("tests.breaker");
            breaker.Patch(AccessTools.Method(typeof(Piece), "GetSnapPoints"),
                prefix: new HarmonyMethod(typeof(PluginTests), nameof(Fail)));
            try
            {
                // Both failing checks fall back to the game's answer, but only one warning is
                // logged.
                Assert.True(Overlaps(45f, Beam("wood_beam(Clone)", 0f)));
                Assert.True(Overlaps(45f, Beam("wood_beam(Clone)", 0f)));
                Assert.Single(Lines("[Warning:Melmeria's Cross Beams] [PritaDor] Overlap check failed, using vanilla's"));
            }
            finally { breaker.UnpatchAll(breaker.Id); }
        }

        [Fact]
        public void UnloadLeavesTheHubAndRemovesThePatch()
        {
            Plugin plugin = Load();
            // Destroying the plugin's object unloads it: it leaves the hub, its prefix is removed,
            // and the game's check refuses the crossing beam again.
            UnityEngine.Object.DestroyImmediate(plugin.gameObject);
            Assert.Empty(Hub.Entries());
            Assert.Equal(0, Prefixes());
            Assert.True(Overlaps(45f, Beam("wood_beam(Clone)", 0f)));
        }

        [Fact]
        public void DuplicateNeedsEveryGhostSnapOnAPlacedSnap()
        {
            var ghost = new List<Vector3> { new Vector3(0f, 0f, 0f), new Vector3(2f, 0f, 0f) };
            // Trace: ghost (0,0,0) is 0.03 from a placed snap and (2,0,0) matches exactly, so the
            // extra snap at 5 does not matter. In the next case (2,0,0) is 0.05 from the nearest
            // snap, too far, so the result is false.
            Assert.True(Plugin.IsDuplicate(ghost, new List<Vector3> { new Vector3(2f, 0f, 0f), new Vector3(0f, 0f, 0.03f), new Vector3(5f, 0f, 0f) }));
            Assert.False(Plugin.IsDuplicate(ghost, new List<Vector3> { new Vector3(0f, 0f, 0f), new Vector3(2f, 0f, 0.05f) }));
            // An empty list on either side gives true.
            Assert.True(Plugin.IsDuplicate(ghost, new List<Vector3>()));
            Assert.True(Plugin.IsDuplicate(new List<Vector3>(), ghost));
        }
    }
}
