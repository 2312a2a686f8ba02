/*
 * Event data naming a star system, an empire, and whether that system's planets are visible.
 */
using System;

public class PlanetsVisibilityChangedEventArgs : EventArgs
{
    public PlanetsVisibilityChangedEventArgs(StarSystemNode starSystemNode, bool visible, Empire empire)
    {
        this.StarSystemNode = starSystemNode;
        this.Visible = visible;
        this.Empire = empire;
    }

    public StarSystemNode StarSystemNode { get; private set; }

    public bool Visible { get; private set; }

    public Empire Empire { get; private set; }
}
