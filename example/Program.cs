// The start: plays the mod loader's part (adding the plug-in) and the game's (a placed beam, a ghost
// beam and the game's overlap check), and prints each verdict.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

GameObject loader = new GameObject("BepInEx_Manager");
PritaDor.Plugin plugin = loader.AddComponent<PritaDor.Plugin>();

Player player = new GameObject("Player").AddComponent<Player>();
List<Piece> placed = new List<Piece> { Beam("wood_beam(Clone)", 0f) };

Ask("Crossing beam, turned 45 degrees", 45f);
Ask("Same beam at the same angle", 0f);
Ask("Same beam turned 180 degrees", 180f);

plugin.Config.Bind("General", "Enabled", true, "").Value = false;
Ask("Crossing beam with Enabled off (the game's check)", 45f);

Object.DestroyImmediate(loader);
Ask("Crossing beam after unload (the game's check)", 45f);

void Ask(string what, float angle)
{
    Piece ghost = Beam("wood_beam", angle);
    player.m_placementGhost = ghost.gameObject;
    bool overlapping = player.IsOverlappingOtherPiece(Vector3.zero, ghost.transform.rotation, "wood_beam", placed, false);
    Console.WriteLine(what + ": " + (overlapping ? "refused" : "placeable"));
    Object.DestroyImmediate(ghost.gameObject);
}

// A 2 m beam at the origin with a snap point at each end.
static Piece Beam(string name, float angle)
{
    GameObject beam = new GameObject(name);
    beam.transform.rotation = Quaternion.Euler(0f, angle, 0f);
    foreach (float end in new[] { -1f, 1f })
    {
        GameObject snap = new GameObject("_snappoint");
        snap.transform.SetParent(beam.transform, false);
        snap.transform.localPosition = new Vector3(end, 0f, 0f);
    }
    return beam.AddComponent<Piece>();
}
