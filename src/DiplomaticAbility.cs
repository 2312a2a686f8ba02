/*
 * Records one diplomatic ability held as of a given turn: a reference to its shared definition
 * plus the turn it became active. When saved, the turn is written as an attribute and the
 * definition as a database reference, so loading resolves it back to the shared definition
 * instance. Dispose only drops that reference.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DiplomaticAbility : ISerializable, IDisposable
{
	public DiplomaticAbilityDefinition Definition { get; private set; }

	/// <summary>
	/// Turn on which the ability became active; -1 when built by the parameterless constructor
	/// until serialization fills it in.
	/// </summary>
	public int ActivationTurn { get; private set; }

	public StaticString Name
	{
		// Falls back to StaticString.Empty so callers can read a name even before a definition is
		// attached or after Dispose has cleared it.
		get { return (Definition != null) ? Definition.Name : StaticString.Empty; }
	}

	/// <summary>
	/// Parameterless form used when loading; both values are set afterwards by the Serialize
	/// methods.
	/// </summary>
	public DiplomaticAbility()
	{
		Definition = null;
		ActivationTurn = -1;
	}

	public DiplomaticAbility(DiplomaticAbilityDefinition definition, int activationTurn)
	{
		Definition = definition;
		ActivationTurn = activationTurn;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// The same call writes the current value when saving and returns the stored value when
		// loading, so assigning the result back works in both directions.
		ActivationTurn = serializer.SerializeAttribute<int>("ActivationTurn", ActivationTurn);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Wraps the definition as a reference into the definition database, so only its identity
		// is stored and loading yields the database's instance.
		DatabaseElementSerializer<DiplomaticAbilityDefinition> definitionSerializer = new DatabaseElementSerializer<DiplomaticAbilityDefinition>(Definition, Databases.GetDatabase<DiplomaticAbilityDefinition>(false));
		Definition = (DiplomaticAbilityDefinition)serializer.SerializeElement<DatabaseElementSerializer<DiplomaticAbilityDefinition>>("Definition", definitionSerializer);
	}

	private bool disposed;

	public void Dispose()
	{
		Dispose(true);
	}

	private void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}

		// The flag is set only inside this branch, so a call with false leaves the object open for
		// a later real dispose.
		if (disposing)
		{
			Definition = null;
			disposed = true;
		}
	}
}
