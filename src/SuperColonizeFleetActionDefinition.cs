/*
 * Colonization definition for the super colonizer. It uses its own ship role, may carry a
 * temporary effect reference and a property name to reset, and builds a SuperColonizeFleetAction
 * from a Fleet and a planet context. Its checks extend the base colonization checks: the empire
 * must have a super colonizer, and the target planet's node must hold no colonized system other
 * than lost or ghost ones. That node must also not be under colonization already.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

[XmlType("SuperColonizeFleetAction")]
[XmlRoot("SuperColonizeFleetAction")]
public class SuperColonizeFleetActionDefinition : ColonizeFleetActionDefinition
{
	/// <summary>
	/// Returned through ShipRoleName, so the inherited colonization logic works with this role.
	/// </summary>
	private static readonly StaticString ReadOnlyShipRoleName = "ShipRoleSuperColonizer";

	[DefaultValue((string)null)]
	[XmlElement("TemporaryEffect")]
	public ColonizationTemporaryEffectReference ColonizationTemporaryEffect { get; private set; }

	[XmlIgnore]
	public StaticString PropertyToReset { get; private set; }

	[XmlAttribute("PropertyToReset")]
	public string XmlSerializablePropertyToReset
	{
		get
		{
			return this.PropertyToReset;
		}
		private set
		{
			this.PropertyToReset = value;
		}
	}

	protected override StaticString ShipRoleName
	{
		get
		{
			return SuperColonizeFleetActionDefinition.ReadOnlyShipRoleName;
		}
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		EntityActionContext_Planet entityActionContext_Planet = context as EntityActionContext_Planet;
		if (entityActionContext_Planet == null)
		{
			Game.LogError("The context is not of type EntityActionContext_Planet.", new object[0]);
			return null;
		}
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.", new object[0]);
			return null;
		}
		return new SuperColonizeFleetAction(entityActionID, this, fleet, entityActionContext_Planet);
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Only validates. A TemporaryEffect without a DurationProperty is logged as a data error
		// but kept.
		if (this.ColonizationTemporaryEffect != null && StaticString.IsNullOrEmpty(this.ColonizationTemporaryEffect.DurationProperty))
		{
			Data.LogError("{0} {1} has an invalid TemporaryEffect DurationProperty.", new object[]
				{
					base.GetType(),
					this.Name
				});
		}
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
		{
			return false;
		}
		Empire empire = initiator.GetEmpire();
		Game.AssertNotNull(empire);
		// Returns false without adding any failure info when the empire has no super colonizer.
		return empire.HasSuperColonizer;
	}

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		EntityActionContext_Planet entityActionContext_Planet = context as EntityActionContext_Planet;
		if (entityActionContext_Planet == null)
		{
			// Unlike BuildEntityAction, which returns null, this throws on a wrong context type.
			throw new Diagnostics.Exception("The context is not an EntityActionContext_Planet (type = {0})", new object[]
				{
					context.GetType()
				});
		}
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		foreach (ColonizedStarSystem current in service.GetValues(entityActionContext_Planet.Planet.StarSystemNode.NodePosition))
		{
			// Any system at that node in a state other than Lost or Ghost blocks the action, and
			// no empire filter is applied.
			if (current.State != StarSystemState.Lost && current.State != StarSystemState.Ghost)
			{
				FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
				return false;
			}
		}
		// Colonization already in progress at the node is reported with the same
		// SystemAlreadyColonized flag.
		if (entityActionContext_Planet.Planet.StarSystemNode.IsBeingColonized())
		{
			FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
			return false;
		}
		return true;
	}

	/// <summary>
	/// XML reference to a temporary effect. Name and DurationProperty are both read as attributes,
	/// and PostDeserialization above checks DurationProperty.
	/// </summary>
	public class ColonizationTemporaryEffectReference
	{
		[XmlIgnore]
		public StaticString Name { get; private set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			private set
			{
				this.Name = value;
			}
		}

		[XmlIgnore]
		public StaticString DurationProperty { get; private set; }

		[XmlAttribute("DurationProperty")]
		public string XmlSerializableDurationProperty
		{
			get
			{
				return this.DurationProperty;
			}
			private set
			{
				this.DurationProperty = value;
			}
		}
	}
}
