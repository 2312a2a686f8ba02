using System;

/// <summary>
/// Something a battle gives an empire once its report is validated: applied on the server, then on
/// every client.
/// </summary>
public abstract class EncounterEmpireReward : IDisposable
{
	public abstract void ClientApplyReward(Empire empire, Encounter encounter);

	public abstract void ServerApplyReward(Empire empire, Encounter encounter);

	public virtual void Dispose()
	{
	}
}
