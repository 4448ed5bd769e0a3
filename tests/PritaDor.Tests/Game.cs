using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RensaNor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The hub's list and Harmony's patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PritaDor.Tests
{
    /// <summary>Plays the loader and the game around each test: an empty hub, the console captured,
    /// and every object made destroyed afterwards.</summary>
    public abstract class Game : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        private readonly TextWriter _console = Console.Out;
        private readonly List<GameObject> _made = new List<GameObject>();
        protected readonly Player Player;

        protected Game()
        {
            AppDomain.CurrentDomain.SetData(Hub.ListKey, null);
            Console.SetOut(Output);
            Player = Make("Player").AddComponent<Player>();
        }

        public virtual void Dispose()
        {
            foreach (GameObject go in _made) Object.DestroyImmediate(go);
            Hub.Unregister();
            Console.SetOut(_console);
        }

        protected GameObject Make(string name)
        {
            GameObject go = new GameObject(name);
            _made.Add(go);
            return go;
        }

        protected Plugin Load()
        {
            return Make("BepInEx_Manager").AddComponent<Plugin>();
        }

        /// <summary>A 2 m beam turned about y, with a snap point at each end unless bare.</summary>
        protected Piece Beam(string name, float angle, float x = 0f, bool bare = false)
        {
            GameObject beam = Make(name);
            beam.transform.position = new Vector3(x, 0f, 0f);
            beam.transform.rotation = Quaternion.Euler(0f, angle, 0f);
            foreach (float end in bare ? new float[0] : new[] { -1f, 1f })
            {
                GameObject snap = new GameObject("_snappoint");
                snap.transform.SetParent(beam.transform, false);
                snap.transform.localPosition = new Vector3(end, 0f, 0f);
            }
            return beam.AddComponent<Piece>();
        }

        /// <summary>The game asking about a ghost beam at the origin.</summary>
        protected bool Overlaps(float angle, Piece placed, bool allowRotated = false, string pieceName = "wood_beam")
        {
            Piece ghost = Beam("wood_beam", angle);
            Player.m_placementGhost = ghost.gameObject;
            return Player.IsOverlappingOtherPiece(Vector3.zero, ghost.transform.rotation, pieceName,
                new List<Piece> { placed }, allowRotated);
        }

        protected string[] Lines(string part)
        {
            return Output.ToString().Split('\n').Where(l => l.Contains(part)).ToArray();
        }
    }
}
