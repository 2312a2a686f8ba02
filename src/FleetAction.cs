/*
 * Base class for actions started by a fleet. It caches the fleet's empire index and prices the
 * definition's extra costs once, on the server, into fixed ComputedExtraCost values. These values
 * travel to clients in the binary stream and are kept in saved elements. ClientStart then tries to
 * pay each stored cost from the fleet. Load refuses a fleet that is destroyed or has no empire,
 * and refreshes the cached index.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.IO;
using Cyrotor.Unity.Framework;

public abstract class FleetAction : EntityAction
{
	protected FleetAction.ComputedExtraCost[] computedExtraCosts;

	public FleetAction(ulong entityActionID, FleetActionDefinition definition, Fleet fleet, EntityActionContext context) : base(entityActionID, definition, fleet, context)
	{
		// Cached at construction and reset in Load, so termination orders can name the empire
		// without going through the fleet.
		this.FleetEmpireIndex = fleet.Empire.Index;
	}

	protected FleetAction()
	{
	}

	public static float FleetSpeedMultiplier
	{
		get
		{
			return Fleet.SpeedMultiplier;
		}
	}

	public virtual bool TerminateOnInterception
	{
		get
		{
			return false;
		}
	}

	public int FleetEmpireIndex { get; private set; }

	public Fleet Fleet
	{
		get
		{
			return base.Initiator as Fleet;
		}
	}

	protected FleetActionDefinition FleetActionDefinition
	{
		get
		{
			return base.Definition as FleetActionDefinition;
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.computedExtraCosts = serializer.SerializeElement<FleetAction.ComputedExtraCost>("ExtraCosts", this.computedExtraCosts);
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// The layout is a count, then name, value and location (as an int) for each cost, in the
		// order Deserialize reads them. Two costs give an int 2 followed by two string/float/int
		// triples. ServerInitialize always assigns an array, empty when there are no costs.
		writer.Write(this.computedExtraCosts.Length);
		for (int i = 0; i < this.computedExtraCosts.Length; i++)
		{
			writer.Write((string)this.computedExtraCosts[i].ResourceName);
			writer.Write(this.computedExtraCosts[i].Value);
			writer.Write((int)this.computedExtraCosts[i].Location);
		}
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		int extraCostCount = reader.ReadInt32();
		this.computedExtraCosts = new FleetAction.ComputedExtraCost[extraCostCount];
		for (int i = 0; i < extraCostCount; i++)
		{
			string resourceName = reader.ReadString();
			float value = reader.ReadSingle();
			ExtraCostLocation location = (ExtraCostLocation)reader.ReadInt32();
			this.computedExtraCosts[i] = new FleetAction.ComputedExtraCost(resourceName, value, location);
		}
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		FleetActionExtraCost[] extraCosts = this.FleetActionDefinition.ExtraCosts;
		ICostResolutionContext costResolutionContext = base.Initiator as ICostResolutionContext;
		// Costs are priced only if the definition lists some and the initiator can resolve costs.
		// Otherwise the empty array keeps Serialize writing a count of 0.
		if (extraCosts != null && costResolutionContext != null)
		{
			this.computedExtraCosts = new FleetAction.ComputedExtraCost[extraCosts.Length];
			for (int i = 0; i < extraCosts.Length; i++)
			{
				FleetActionExtraCost cost = extraCosts[i];
				// The amount is fixed here, with bonuses applied by the treasury, and is not
				// recomputed on clients.
				float extraCostAmount = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, this.Definition, cost);
				this.computedExtraCosts[i] = new FleetAction.ComputedExtraCost(cost.ResourceName, extraCostAmount, cost.Location);
			}
		}
		else
		{
			this.computedExtraCosts = new FleetAction.ComputedExtraCost[0];
		}
		return true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game.AssertNotNull(this.Fleet);
		if (this.Fleet.IsDestroyed || this.Fleet.Empire == null)
		{
			return false;
		}
		this.FleetEmpireIndex = this.Fleet.Empire.Index;
		return true;
	}

	protected override void ClientStart()
	{
		base.ClientStart();
		// Each stored cost is tried in order, and the result of each payment attempt is not
		// checked.
		if (this.computedExtraCosts != null)
		{
			for (int i = 0; i < this.computedExtraCosts.Length; i++)
			{
				this.FleetActionDefinition.TryPayExtraCost(this.Fleet, this.computedExtraCosts[i], null);
			}
		}
	}

	/// <summary>
	/// A cost whose value was computed in advance. GetValue ignores the interpreter context and
	/// returns the stored value, it carries no flags and is never instant, and Clone copies its
	/// name, value and location.
	/// </summary>
	public class ComputedExtraCost : EntityActionComputedCost, IActionExtraCost, ICost
	{
		public ComputedExtraCost(StaticString resourceName, float stockValue, ExtraCostLocation location) : base(resourceName, stockValue)
		{
			this.Location = location;
		}

		protected ComputedExtraCost()
		{
		}

		public ExtraCostLocation Location { get; private set; }

		public StaticString[] Flags
		{
			get
			{
				return null;
			}
		}

		public bool Instant
		{
			get
			{
				return false;
			}
		}

		public bool InstantOnCompletion
		{
			get
			{
				return false;
			}
		}

		public ICost Clone()
		{
			return new FleetAction.ComputedExtraCost(this.ResourceName, this.Value, this.Location);
		}

		public float GetValue(InterpreterContext context)
		{
			return this.Value;
		}

		public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);
			// The location is saved as its own element after the base cost data.
			this.Location = serializer.SerializeElement<ExtraCostLocation>("Location", this.Location);
		}
	}
}
