/*
 * Defines a propaganda action that a colonized star system runs over time against a construction
 * in its queue. Two settings come from XML: a named reference to a politics definition, resolved
 * lazily and cached, and a score-gain formula, tokenized to reverse Polish notation in
 * PostDeserialization. BuildEntityActionContext wraps a Construction, given directly or by GUID,
 * in a queue context. BuildEntityAction accepts only a ColonizedStarSystem paired with such a
 * context. CheckInitiator allows colonies and outposts and rejects lost or ghost systems.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;


[XmlRoot("PropagandaSystemAction")]
[XmlType("PropagandaSystemAction")]
public class PropagandaSystemActionDefinition : StarSystemActionDefinition
{
	#region Variables

	/// <summary>
	/// Cache filled by GetInstanceFromXmlReference through its ref argument, so the named reference
	/// is resolved once and then reused.
	/// </summary>
	private PoliticsDefinition politicsDefinition;

	#endregion


	#region Serialized fields

	[XmlElement("PoliticsDefinition")]
	[global::System.ComponentModel.DefaultValue(null)]
	public XmlNamedReference XmlSerializablePoliticsDefinition { get; private set; }

	[XmlElement("PoliticalScoreGainFormula")]
	[global::System.ComponentModel.DefaultValue(null)]
	public string PoliticalScoreGainFormula { get; private set; }

	#endregion

	#region Properties

	/// <summary>
	/// Null until PostDeserialization tokenizes a formula. It stays null when no formula is set or
	/// when tokenizing throws.
	/// </summary>
	public object[] PoliticsScoreGainFormulaTokens { get; private set; }

	public PoliticsDefinition PoliticsDefinition
	{
		get
		{
			// With no reference in the XML the property is null, and the cache is left untouched.
			if (this.XmlSerializablePoliticsDefinition == null)
			{
				return null;
			}
			return XmlNamedReference.GetInstanceFromXmlReference<PoliticsDefinition>(this.XmlSerializablePoliticsDefinition, ref this.politicsDefinition);
		}
	}

	#endregion

	#region Overrides

	public override bool IsContextNeeded
	{
		get { return true; }
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	public override bool ActionOverTime
	{
		get { return true; }
	}


	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem");
			return null;
		}

		if (!(context is EntityActionContext_ConstructionInQueue))
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_ConstructionInQueue");
			return null;
		}

		EntityAction entityAction = new PropagandaSystemAction(entityActionID, this, (ColonizedStarSystem)initiator, (EntityActionContext_ConstructionInQueue)context);
		return entityAction;
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		if (parameters.Length > 0)
		{
			if (parameters[0] is Construction)
				return new EntityActionContext_ConstructionInQueue(parameters[0] as Construction);

			// A ulong is looked up as a GUID. A found entity that is not a Construction falls
			// through to the warning and null.
			if (parameters[0] is ulong)
			{
				GameEntityGUID gameEntityGUID = (GameEntityGUID)(ulong)parameters[0];
				IGameEntity gameEntity;
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
				{
					Construction construction = gameEntity as Construction;
					if (construction != null)
						return new EntityActionContext_ConstructionInQueue(construction);
				}
			}
		}

		Game.LogWarning("The given parameters did not allow the function to build the requested context.");

		return null;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (!string.IsNullOrEmpty(this.PoliticalScoreGainFormula))
		{
			// A malformed formula is logged rather than thrown, so loading continues and the token
			// array stays null.
			try
			{
				string formula = this.PoliticalScoreGainFormula;
				this.PoliticsScoreGainFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
			}
			catch(Exception ex)
			{
				Diagnostics.LogError("An exception has been raised while parsing the PropagandaSystemAction formula : {0}", ex.ToString());
			}
		}
	}

	#endregion

	#region Checks

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
		{
			return false;
		}

		ColonizedStarSystem colonizedStarSystem = initiator as ColonizedStarSystem;
		Game.AssertNotNull(colonizedStarSystem);

		// Colony and Outpost pass, while Lost and Ghost are reported as failures. None and any
		// value outside the listed states throw instead of adding a failure.
		switch (colonizedStarSystem.State)
		{
			case StarSystemState.Colony:
			case StarSystemState.Outpost:
				break;
			case StarSystemState.Lost:
			case StarSystemState.Ghost:
				FailureInfo.Add(FailureFlags.StarSystemStateIsntOutpost, failureInfos);
				return false;
			case StarSystemState.None:
				throw new ArgumentException();
			default:
				throw new ArgumentOutOfRangeException();
		}

		return true;
	}

	#endregion
}
