using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace PritaDor
{
    // Melmeria's Cross Beams 1.0.5: lets an angled beam snap where it CROSSES another beam of the
    // same kind, while a real duplicate (same place, same angle: a piece whose snap points land on
    // the existing piece's snap points) is refused exactly as vanilla refuses it.
    [BepInPlugin(Guid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "melmeria.valheim.crossbeams";
        public const string PluginName = "Melmeria's Cross Beams";
        public const string PluginVersion = "1.0.5";
        public const string PluginAuthor = "Evbetra(With_ClaudeAI)";

        // The tolerance for "the same place", and the rotation allowance.
        internal const float SamePlace = 0.05f;
        internal const float RotatedAllowance = 10f;

        internal const string LogTag = "[PritaDor] ";
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> Enabled;

        private static FieldInfo _ghostField;
        private static Type _pieceType;
        private static MethodInfo _getSnapPoints;

        // One warning only: a failed check falls back to vanilla, not once per
        // refresh per piece.
        private static bool _failedOnce;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true,
                "Lets an angled beam snap where it crosses another beam of the same kind. " +
                "A real duplicate (a piece whose snap points land on the existing piece's snap " +
                "points) is still refused, as in vanilla.");

            // A fresh suffix gives each load its own Harmony id, so UnpatchSelf in OnDestroy
            // removes only this instance's patches.
            _harmony = new Harmony("melmeria.valheim.crossbeams." +
                System.Guid.NewGuid().ToString("N").Substring(0, 8));

            // Optional hub registration; the whole block is under its own try.
            try
            {
                RensaNor.Hub.Register(Guid, PluginName, PluginVersion, Config, Logger, _harmony);
            }
            catch (Exception exc)
            {
                Log.LogWarning(LogTag + "Mod hub: could not add " + PluginName + ": " + exc.Message);
            }

            // All reflection targets resolved once, here.
            Type playerType = AccessTools.TypeByName("Player");
            _pieceType = AccessTools.TypeByName("Piece");
            MethodInfo overlap = playerType == null ? null
                : AccessTools.Method(playerType, "IsOverlappingOtherPiece");
            _ghostField = playerType == null ? null : AccessTools.Field(playerType, "m_placementGhost");
            _getSnapPoints = _pieceType == null ? null
                : AccessTools.Method(_pieceType, "GetSnapPoints", new Type[] { typeof(List<Transform>) });

            ParameterInfo[] sig = overlap == null ? null : overlap.GetParameters();
            // Parameter 3 arrives as object in the prefix, so its type is not pinned here; the
            // others must match or nothing is patched.
            if (overlap == null || sig.Length != 5 || sig[0].ParameterType != typeof(Vector3)
                || sig[1].ParameterType != typeof(Quaternion) || sig[2].ParameterType != typeof(string)
                || sig[4].ParameterType != typeof(bool)
                || _ghostField == null || _getSnapPoints == null)
            {
                Log.LogError(LogTag + PluginName + " " + PluginVersion +
                    ": Player.IsOverlappingOtherPiece / Piece.GetSnapPoints not found or changed " +
                    "in this game version; nothing patched (vanilla snapping).");
                return;
            }

            _harmony.Patch(overlap, prefix: new HarmonyMethod(typeof(Plugin), nameof(OverlapPrefix)));
            Log.LogInfo(LogTag + PluginName + " " + PluginVersion +
                " loaded: crossed pieces can snap, real duplicates are still refused.");
        }

        private void OnDestroy()
        {
            try { RensaNor.Hub.Unregister(); }
            catch (Exception exc) { if (Log != null) Log.LogWarning(LogTag + "Mod hub: " + exc.Message); }
            if (_harmony != null) _harmony.UnpatchSelf();
        }

        // Replaces IsOverlappingOtherPiece when Enabled: `false` is the vanilla verdict
        // "not overlapping", so the preview shows placeable and the press is let through.
        // Any problem returns true and leaves vanilla's own check in charge.
        private static bool OverlapPrefix(object __instance, Vector3 p, Quaternion rotation,
            string pieceName, object pieces, bool allowRotatedOverlap, ref bool __result)
        {
            // Returning true runs vanilla's check unchanged.
            if (Enabled == null || !Enabled.Value) return true;
            try
            {
                GameObject ghost = _ghostField.GetValue(__instance) as GameObject;
                Component ghostPiece = ghost == null ? null : ghost.GetComponent(_pieceType);
                // No ghost piece or no list to compare against: leave the verdict to vanilla.
                if (ghostPiece == null || pieces == null) return true;

                // Computed once per call, from the ghost as it now stands.
                List<Vector3> ghostNow = null;

                // Default verdict is "not overlapping"; only a confirmed duplicate turns it to
                // true.
                __result = false;
                foreach (object item in (System.Collections.IEnumerable)pieces)
                {
                    Component placed = item as Component;
                    if (placed == null) continue;

                    // Same place, and same angle apart from the allowance, and the same piece.
                    if (Vector3.Distance(p, placed.transform.position) >= SamePlace) continue;
                    // The angle only matters when the caller allows rotated overlap; otherwise any
                    // angle passes this gate.
                    if (allowRotatedOverlap &&
                        Quaternion.Angle(placed.transform.rotation, rotation) > RotatedAllowance) continue;
                    // Only a prefix must match, so instance names carrying a suffix after the
                    // piece name still count as the same piece.
                    if (!placed.gameObject.name.StartsWith(pieceName, StringComparison.Ordinal)) continue;

                    // Built lazily, only once some placed piece has passed all three gates.
                    if (ghostNow == null)
                    {
                        // Translation only, from where the ghost stands to the snap position p.
                        // Ghost at (0,0,0), p at (1,0,0): a ghost snap at (0.5,0,0) is tested at
                        // (1.5,0,0).
                        Vector3 offset = p - ghost.transform.position;
                        ghostNow = new List<Vector3>();
                        foreach (Transform gp in SnapPoints(ghostPiece))
                            ghostNow.Add(gp.position + offset);
                    }

                    var placedNow = new List<Vector3>();
                    foreach (Transform tp in SnapPoints(placed))
                        placedNow.Add(tp.position);

                    if (IsDuplicate(ghostNow, placedNow)) { __result = true; break; }
                }
                // Skips the original; __result holds this loop's verdict.
                return false;
            }
            catch (Exception exc)
            {
                // Logs one warning, then falls back to vanilla on every later failure.
                if (!_failedOnce)
                {
                    _failedOnce = true;
                    Log.LogWarning(LogTag + "Overlap check failed, using vanilla's: " + exc);
                }
                return true;
            }
        }

        // Piece.GetSnapPoints, called by reflection:
        //   void GetSnapPoints(List<Transform> snapPoints)
        private static List<Transform> SnapPoints(Component piece)
        {
            var points = new List<Transform>();
            // The method returns nothing; it fills the list it is given.
            _getSnapPoints.Invoke(piece, new object[] { points });
            return points;
        }

        // A real duplicate's snap sets COINCIDE: every snap point of the ghost, put at "here",
        // lands within SamePlace of an existing snap point. The crossing beam's snaps land
        // elsewhere and its check fails there. Only ever called once a positional gate passed.
        internal static bool IsDuplicate(List<Vector3> ghostSnapsAtSnap, List<Vector3> existingWorldSnaps)
        {
            // No snap points on either side cannot prove a crossing, so the piece is refused as a
            // duplicate.
            if (ghostSnapsAtSnap.Count == 0 || existingWorldSnaps.Count == 0) return true;

            foreach (Vector3 g in ghostSnapsAtSnap)
            {
                bool hit = false;
                foreach (Vector3 e in existingWorldSnaps)
                {
                    // Only ghost points need a match; extra existing points do not matter. Ghost
                    // snaps (0,0,0),(2,0,0) against existing (0,0,0.03),(2,0,0): both hit,
                    // duplicate. Against (1,-1,0),(1,1,0): the first misses, a crossing.
                    if (Vector3.Distance(g, e) < SamePlace) { hit = true; break; }
                }
                if (!hit) return false;   // this ghost snap point is not where anything is
            }
            return true;                  // every ghost snap point is where something is: same place
        }
    }
}
