/*
 * Holds the initiator and target empires of a pressure effect. When saved, each empire is stored
 * as its index, or -1 when null; after loading, LoadGame turns those indices back into empire
 * objects. Subclasses add their own attributes on top of these two indices.
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class DiplomaticPressureEffectContext : IDisposable, ISerializable
{
	protected bool disposed = false;

	/// <summary>
	/// Holds the index saved for or loaded from the save; -1 means no empire.
	/// </summary>
	private int serializedInitiatorEmpireIndex = -1;

	private int serializedTargetEmpireIndex = -1;

	public Empire InitiatorEmpire { get; protected set; }

	public Empire TargetEmpire { get; protected set; }

	public DiplomaticPressureEffectContext(Empire initiatorEmpire, Empire targetEmpire)
	{
		InitiatorEmpire = initiatorEmpire;
		TargetEmpire = targetEmpire;
	}

	protected DiplomaticPressureEffectContext()
	{
		// Default
	}

	public void Dispose()
	{
		Dispose(true);
	}

	public virtual void LoadGame(Game game)
	{
		// An index of -1 leaves InitiatorEmpire null rather than resolving it.
		if (serializedInitiatorEmpireIndex >= 0)
		{
			InitiatorEmpire = game.Empires[serializedInitiatorEmpireIndex];
		}

		if (serializedTargetEmpireIndex >= 0)
		{
			TargetEmpire = game.Empires[serializedTargetEmpireIndex];
		}
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// The saved value is also kept in the field, so on load the field holds the stored index
		// ready for LoadGame.
		serializedInitiatorEmpireIndex = serializer.SerializeAttribute<int>("InitiatorEmpire", InitiatorEmpire != null ? InitiatorEmpire.Index : -1);
		serializedTargetEmpireIndex = serializer.SerializeAttribute<int>("TargetEmpire", TargetEmpire != null ? TargetEmpire.Index : -1);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) { }

	protected virtual void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}

		// Logs on every first call, whether or not disposing is true; the flag is only set in the
		// disposing branch.
		Game.Log("[Diplo] Disposing {0}...", new object[] { GetType() });

		if (disposing)
		{
			InitiatorEmpire = null;
			TargetEmpire = null;

			disposed = true;
		}
	}
}
