/*
 * Event data naming the empire whose outcome was applied, the outcome definition, and whether the
 * operation was a trace; values are set once in the constructor.
 */
using System;

public class HackingOperationOutcomeAppliedEventArgs : EventArgs
{
    public HackingOperationOutcomeAppliedEventArgs(Empire empire, HackingOperationOutcomeDefinition outcome, bool isTrace)
    {
        this.Empire = empire;
        this.HackingOperationOutcomeDefinition = outcome;
        this.IsTrace = isTrace;
    }

    public Empire Empire { get; private set; }

    public HackingOperationOutcomeDefinition HackingOperationOutcomeDefinition { get; private set; }

    public bool IsTrace { get; private set; }
}
