/*
 * Carries whether an encounter was added or removed, and that encounter's GUID as a raw number.
 */
using System;
public class EncounterRepositoryChangeEventArgs : EventArgs
{
    public EncounterRepositoryChangeAction Action { get; private set; }
    public ulong EncounterGUID { get; private set; }
    public EncounterRepositoryChangeEventArgs(EncounterRepositoryChangeAction action, ulong encounterGUID)
    {
        this.Action = action;
        this.EncounterGUID = encounterGUID;
    }
}
