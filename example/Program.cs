// The start: plays the mod loader's part (adding the plug-in) and the game's (a placed beam, a ghost
// beam and the game's overlap check, then its settings dialog with the hub's Mods tab), and prints
// each verdict and what the Mods page shows.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

GameObject loader = new GameObject("BepInEx_Manager");
PritaDor.Plugin plugin = loader.AddComponent<PritaDor.Plugin>();

Player player = new GameObject("Player").AddComponent<Player>();
List<Piece> placed = new List<Piece> { Beam("wood_beam(Clone)", 0f) };

Ask("Crossing beam, turned 45 degrees", 45f);
Ask("Same beam at the same angle", 0f);
Ask("Same beam turned 180 degrees", 180f);

// The game opens its settings dialog; the player clicks Mods.
Settings dialog = new GameObject("Settings").AddComponent<Settings>();
Console.WriteLine("Settings tabs: " + string.Join(", ", dialog.GetComponentsInChildren<Button>().Select(Label)));
dialog.GetComponentsInChildren<Button>().Single(b => Label(b) == "Mods").onClick.Invoke();
Transform window = dialog.transform.Find("Mods");
foreach (TMP_Text t in window.GetComponentsInChildren<TMP_Text>().Where(t => t.text != ""))
    Console.WriteLine((t.transform.parent.name == "Section" ? "  side item: " : "  page: ") + t.text);
window.GetComponentInChildren<Toggle>().isOn = false;
Console.WriteLine("Enabled switched off on the Mods page: " + plugin.Config.Bind("General", "Enabled", true, "").Value);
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

static string Label(Button b)
{
    return b.GetComponentInChildren<TMP_Text>().text;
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
