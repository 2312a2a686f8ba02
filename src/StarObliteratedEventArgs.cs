/*
 * Event data for an obliterated star system: the system, whether it had defense and super defense,
 * and a direction vector.
 */
using System;
using UnityEngine;

public class StarObliteratedEventArgs : EventArgs
{
    public StarObliteratedEventArgs(StarSystemNode starSystemNode, bool hasDefense, bool hasSuperDefense, Vector3 direction)
    {
        this.StarSystemNode = starSystemNode;
        this.HasDefense = hasDefense;
        this.HasSuperDefense = hasSuperDefense;
        this.Direction = direction;
    }

    public StarSystemNode StarSystemNode { get; private set; }

    public bool HasDefense { get; private set; }

    public bool HasSuperDefense { get; private set; }

    public Vector3 Direction { get; private set; }
}
