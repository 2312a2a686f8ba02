/*
 * Ties a faction pact effect definition to the empire it targets. On save only the empire's index
 * and a database reference to the definition are stored; the Empire object itself is not written.
 * After loading, LoadGame has to run before Empire is used, because until then only the saved
 * index is set.
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class DiplomaticFactionPactEffect : ISerializable
{
	private int targetEmpireIndex;

	/// <summary>
	/// Used when loading; Definition and Empire stay null until the Serialize methods and LoadGame
	/// fill them.
	/// </summary>
	protected DiplomaticFactionPactEffect()
	{
		// Default
	}

	public DiplomaticFactionPactEffect(DiplomaticFactionPactEffectDefinition definition, Empire empire)
	{
		Definition = definition;
		this.Empire = empire;

		targetEmpireIndex = empire.Index;
	}

	public DiplomaticFactionPactEffectDefinition Definition { get; private set; }

	public Empire Empire { get; private set; }

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Round-trips the index: written on save, returned from the save on load.
		targetEmpireIndex = serializer.SerializeAttribute<int>("targetEmpireIndex", targetEmpireIndex);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Stores the definition as a reference into its database so loading returns the shared
		// instance.
		IDatabase<DiplomaticFactionPactEffectDefinition> database = Databases.GetDatabase<DiplomaticFactionPactEffectDefinition>(false);
		DatabaseElementSerializer<DiplomaticFactionPactEffectDefinition> definitionSerializer = new DatabaseElementSerializer<DiplomaticFactionPactEffectDefinition>(Definition, database);
		Definition = (DiplomaticFactionPactEffectDefinition)serializer.SerializeElement<DatabaseElementSerializer<DiplomaticFactionPactEffectDefinition>>("Definition", definitionSerializer);
	}

	public void LoadGame(Game game)
	{
		// Resolves the saved index against the game's empire list, e.g. index 2 gives
		// game.Empires[2].
		Empire = game.Empires[targetEmpireIndex];
	}

	/// <summary>
	/// Drops both references; nothing else is disposed here.
	/// </summary>
	public void Release()
	{
		Empire = null;
		Definition = null;
	}
}
