// Stand-in for the game's player and building pieces: only the members the plug-in reaches by name,
// with the game's own plain overlap check.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    // The snap points are the piece's children named "_snappoint".
    public void GetSnapPoints(List<Transform> points)
    {
        foreach (Transform child in transform)
            if (child.name == "_snappoint") points.Add(child);
    }
}

public class Player : MonoBehaviour
{
    public GameObject m_placementGhost;

    // Not inlined, so a patch reaches every caller.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsOverlappingOtherPiece(Vector3 p, Quaternion rotation, string pieceName, List<Piece> pieces, bool allowRotatedOverlap)
    {
        foreach (Piece piece in pieces)
        {
            if (Vector3.Distance(p, piece.transform.position) < 0.05f
                && (!allowRotatedOverlap || Quaternion.Angle(piece.transform.rotation, rotation) < 10f)
                && piece.gameObject.name.StartsWith(pieceName, StringComparison.Ordinal))
                return true;
        }
        return false;
    }
}
