/*
 * Context that binds a major empire and a minor empire, and acts as an entity context on the minor
 * empire. It lazily fetches the simulation wrapper for the minor empire's relation with the major
 * one. Its binary form writes both empire indices after the base entity GUID.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.IO;

public class EntityActionContext_EmpireWithRelation : EntityActionContext_IGameEntity
{
	private SimulationObjectWrapper minorRelationSimulation;

	public EntityActionContext_EmpireWithRelation()
	{
	}

	public EntityActionContext_EmpireWithRelation(MajorEmpire majorEmpire, MinorEmpire minorEmpire) : base(minorEmpire)
	{
		this.MinorEmpire = minorEmpire;
		this.MajorEmpire = majorEmpire;
	}

	public MinorEmpire MinorEmpire { get; private set; }

	public MajorEmpire MajorEmpire { get; private set; }

	public SimulationObjectWrapper MinorRelationSimulation
	{
		get
		{
			// The relation wrapper is fetched lazily and cached. Changing the empires through
			// SetValues clears the cache.
			if (this.minorRelationSimulation == null)
			{
				// Asks the minor empire's foreign-affairs agency for its relation with the major
				// empire, so both empires must be set by now.
				DepartmentOfForeignAffairs agency = this.MinorEmpire.GetAgency<DepartmentOfForeignAffairs>();
				this.minorRelationSimulation = agency.GetMinorRelationSimulationWrapper(this.MajorEmpire);
			}
			return this.minorRelationSimulation;
		}
	}


	public void SetValues(MajorEmpire majorEmpire, MinorEmpire minor)
	{
		this.MajorEmpire = majorEmpire;
		this.MinorEmpire = minor;
		// Clears the cached wrapper so the next read fetches the relation for the new pair.
		this.minorRelationSimulation = null;
		// Keeps the base entity and its GUID in step with the new minor empire.
		this.IGameEntity = minor;
	}


	/// <summary>
	/// Equality looks only at the minor empire reference. Two contexts with the same minor empire
	/// but different major empires therefore compare equal.
	/// </summary>
	public override bool Equals(object obj)
	{
		EntityActionContext_EmpireWithRelation context = obj as EntityActionContext_EmpireWithRelation;

		if (context == null)
		{
			return false;
		}

		if (context.IGameEntity != IGameEntity)
		{
			return false;
		}

		return true;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public override void Serialize(System.IO.BinaryWriter writer)
	{
		base.Serialize(writer);

		// Writes the minor index, then the major index, after the base GUID. Deserialize reads
		// them in the same order.
		writer.Write(MinorEmpire.Index);
		writer.Write(MajorEmpire.Index);
	}

	public override void Deserialize(System.IO.BinaryReader reader)
	{
		base.Deserialize(reader);

		Game game = Services.GetService<Cyrotor.Unity.Game.IGameService>().Game as Game;

		int minorId = reader.ReadInt32();

		// An empire that is already set is kept. Its index is still read so the stream stays
		// aligned.
		if (MinorEmpire == null)
		{
			MinorEmpire = game.Empires[minorId] as MinorEmpire;
		}

		int majorId = reader.ReadInt32();

		if (MajorEmpire == null)
		{
			MajorEmpire = game.Empires[majorId] as MajorEmpire;
		}
	}
}
