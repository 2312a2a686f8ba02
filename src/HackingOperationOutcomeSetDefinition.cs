/*
 * Combines several hacking outcome definitions, referenced by name in XML, into one outcome. Its
 * targeting flags and validity checks are folded with Any or All logic. The referenced outcomes
 * are resolved lazily under a lock and cached. Applying effects and filling parameters go to every
 * sub-outcome, and effects are applied only for those that IsValid accepts. Descriptions join each
 * sub-outcome's text, highlighted when valid and otherwise formatted with failure reasons.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class HackingOperationOutcomeSetDefinition : HackingOperationOutcomeDefinition
{
	/// <summary>
	/// With Any, the set passes when at least one sub-outcome passes. With All, every sub-outcome
	/// must pass. With no sub-outcomes, Any yields false and All yields true.
	/// </summary>
	public enum ValidityComposition
	{
		Any,
		All
	}

	/// <summary>
	/// Resolved sub-outcomes, aligned by index with XmlSerializableOutcomeReferences. An entry is
	/// null when its reference failed to resolve.
	/// </summary>
	private HackingOperationOutcomeDefinition[] hackingOperationOutcomes;

	/// <summary>
	/// Serializes the lazy resolution in Outcomes so only one thread fills the cache.
	/// </summary>
	private readonly object outcomeLock = new object();

	/// <summary>
	/// Reused scratch list for GetDescription, cleared before each sub-outcome's validity check.
	/// </summary>
	private List<FailureInfo> failureInfosCache = new List<FailureInfo>();

	[XmlAttribute("Composition", typeof(ValidityComposition))]
	public ValidityComposition Composition { get; set; }

	[XmlElement(ElementName = "HackingOperationOutcomeDefinitionReference", Type = typeof(XmlNamedReference))]
	public XmlNamedReference[] XmlSerializableOutcomeReferences { get; set; }

	[XmlIgnore]
	public HackingOperationOutcomeDefinition[] Outcomes
	{
		get
		{
			lock (outcomeLock)
			{
				// Resolution happens once. Afterwards the cached array is returned as is,
				// including any null entries logged below.
				if (hackingOperationOutcomes == null)
				{
					hackingOperationOutcomes = XmlNamedReference.GetInstancesFromXmlReferences(XmlSerializableOutcomeReferences, ref hackingOperationOutcomes);
					for (int i = 0; i < hackingOperationOutcomes.Length; i++)
					{
						if (hackingOperationOutcomes[i] == null)
						{
							Data.LogError("Invalid reference to HackingOperationOutcome {0} in {1}", XmlSerializableOutcomeReferences[i].Name, Name);
						}
					}
				}
				return hackingOperationOutcomes;
			}
		}
	}

	/// <summary>
	/// This loop stops early. With Any, the first sub-outcome that can target colonized systems
	/// returns true; with All, the first that cannot returns false. For example, flags true and
	/// false give true under Any and false under All. The other three targeting flags follow the
	/// same pattern.
	/// </summary>
	public override bool CanTargetColonizedStarSystems
	{
		get
		{
			for (int i = 0; i < Outcomes.Length; i++)
			{
				bool canTargetColonizedStarSystems = Outcomes[i].CanTargetColonizedStarSystems;
				if (canTargetColonizedStarSystems && Composition == ValidityComposition.Any)
				{
					return true;
				}
				if (!canTargetColonizedStarSystems && Composition == ValidityComposition.All)
				{
					return false;
				}
			}
			if (Composition == ValidityComposition.Any)
			{
				return false;
			}
			return true;
		}
	}

	public override bool CanTargetSpecialNodes
	{
		get
		{
			for (int i = 0; i < Outcomes.Length; i++)
			{
				bool canTargetSpecialNodes = Outcomes[i].CanTargetSpecialNodes;
				if (canTargetSpecialNodes && Composition == ValidityComposition.Any)
				{
					return true;
				}
				if (!canTargetSpecialNodes && Composition == ValidityComposition.All)
				{
					return false;
				}
			}
			if (Composition == ValidityComposition.Any)
			{
				return false;
			}
			return true;
		}
	}

	public override bool CanTargetStarSystemNodes
	{
		get
		{
			for (int i = 0; i < Outcomes.Length; i++)
			{
				bool canTargetStarSystemNodes = Outcomes[i].CanTargetStarSystemNodes;
				if (canTargetStarSystemNodes && Composition == ValidityComposition.Any)
				{
					return true;
				}
				if (!canTargetStarSystemNodes && Composition == ValidityComposition.All)
				{
					return false;
				}
			}
			if (Composition == ValidityComposition.Any)
			{
				return false;
			}
			return true;
		}
	}

	public override bool CanTargetBackdoors
	{
		get
		{
			for (int i = 0; i < Outcomes.Length; i++)
			{
				bool canTargetBackdoors = Outcomes[i].CanTargetBackdoors;
				if (canTargetBackdoors && Composition == ValidityComposition.Any)
				{
					return true;
				}
				if (!canTargetBackdoors && Composition == ValidityComposition.All)
				{
					return false;
				}
			}
			if (Composition == ValidityComposition.Any)
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Under Any the set never requires a parameter. Under All it requires one when any sub-outcome
	/// does. More than one such sub-outcome is logged as an error but still returns true.
	/// </summary>
	public override bool RequiresParameter
	{
		get
		{
			if (Composition == ValidityComposition.Any)
			{
				return false;
			}
			bool requiresParameter = false;
			for (int i = 0; i < Outcomes.Length; i++)
			{
				if (Outcomes[i].RequiresParameter)
				{
					if (requiresParameter)
					{
						Data.LogError("{0} {1} has several sub-outcomes which require a parameter, this is not supported.", GetType(), Name);
					}
					requiresParameter = true;
				}
			}
			return requiresParameter;
		}
	}

	/// <summary>
	/// True if any sub-outcome may use a parameter, whatever the Composition.
	/// </summary>
	public override bool MayUseParameter
	{
		get
		{
			for (int i = 0; i < Outcomes.Length; i++)
			{
				if (Outcomes[i].MayUseParameter)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Returns the first non-empty flag in outcome order, or null if none has one.
	/// </summary>
	public override StaticString NoParameterFailureFlag
	{
		get
		{
			for (int i = 0; i < Outcomes.Length; i++)
			{
				if (!StaticString.IsNullOrEmpty(Outcomes[i].NoParameterFailureFlag))
				{
					return Outcomes[i].NoParameterFailureFlag;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Returns the first non-null tooltip class in outcome order, or null if none supplies one.
	/// </summary>
	public override StaticString ParameterTooltipClass
	{
		get
		{
			for (int i = 0; i < Outcomes.Length; i++)
			{
				if (Outcomes[i].ParameterTooltipClass != null)
				{
					return Outcomes[i].ParameterTooltipClass;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The base check must pass first. Sub-outcomes then add their failures to the shared
	/// failureInfos list as they are checked. Under Any, the list can therefore hold failures from
	/// outcomes checked before the one that passed.
	/// </summary>
	public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
		{
			return false;
		}
		for (int i = 0; i < Outcomes.Length; i++)
		{
			bool isOutcomeValid = Outcomes[i].CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos);
			if (isOutcomeValid && Composition == ValidityComposition.Any)
			{
				return true;
			}
			if (!isOutcomeValid && Composition == ValidityComposition.All)
			{
				return false;
			}
		}
		if (Composition == ValidityComposition.Any)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Same fold as CheckHackingEmpireAndTarget, applied to an existing operation.
	/// </summary>
	public override bool CheckHackingOperation(HackingOperation operation, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckHackingOperation(operation, failureInfos))
		{
			return false;
		}
		for (int i = 0; i < Outcomes.Length; i++)
		{
			bool isOutcomeValid = Outcomes[i].CheckHackingOperation(operation, failureInfos);
			if (isOutcomeValid && Composition == ValidityComposition.Any)
			{
				return true;
			}
			if (!isOutcomeValid && Composition == ValidityComposition.All)
			{
				return false;
			}
		}
		if (Composition == ValidityComposition.Any)
		{
			return false;
		}
		return true;
	}

	public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
	{
		base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
		// Each sub-outcome is checked again with IsValid at apply time, and only those that pass
		// apply effects, whatever the Composition. Under Any, several valid sub-outcomes all
		// apply.
		for (int i = 0; i < Outcomes.Length; i++)
		{
			if (Outcomes[i].IsValid(hackingOperation, parameter))
			{
				Outcomes[i].ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
			}
		}
	}

	public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
	{
		base.ClientApplyEffects(hackingOperation, parameter);
		for (int i = 0; i < Outcomes.Length; i++)
		{
			if (Outcomes[i].IsValid(hackingOperation, parameter))
			{
				Outcomes[i].ClientApplyEffects(hackingOperation, parameter);
			}
		}
	}

	public override string GetDescription(HackingOperation hackingOperation)
	{
		// Accumulated text. A newline goes before each non-empty description except the first.
		string empty = string.Empty;
		for (int i = 0; i < Outcomes.Length; i++)
		{
			string description = Outcomes[i].GetDescription(hackingOperation);
			if (string.IsNullOrEmpty(description))
			{
				continue;
			}
			if (!string.IsNullOrEmpty(empty))
			{
				empty += "\n";
			}
			failureInfosCache.Clear();
			// Validity is checked with a null parameter, so the text reflects the outcome's
			// general validity rather than any chosen parameter.
			if (Outcomes[i].IsValid(hackingOperation, null, failureInfosCache))
			{
				empty += Gui.HighlightText(description);
			}
			else
			{
				empty += Gui.FormatFailureInfos(description, failureInfosCache);
			}
		}
		return empty;
	}

	public override void FillAvailableParameters(Empire hackingEmpire, IHackingOperationTarget target, List<StaticString> parameters)
	{
		// Every sub-outcome appends to the same list in order, so parameters from several outcomes
		// are merged and duplicates are kept.
		for (int i = 0; i < Outcomes.Length; i++)
		{
			Outcomes[i].FillAvailableParameters(hackingEmpire, target, parameters);
		}
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// A set with no references is logged as a data error, and loading continues.
		if (XmlSerializableOutcomeReferences == null)
		{
			Data.LogError("{0} {1} has no HackingOperationOutcomeDefinitionReference", GetType(), Name);
		}
	}

	public override bool CheckParameter(Empire hackingEmpire, IHackingOperationTarget target, StaticString parameter, List<FailureInfo> failureInfos = null)
	{
		// Only sub-outcomes that may use a parameter check it, and each of them must accept it
		// whatever the Composition. The first rejection returns false. A set with no such
		// sub-outcome accepts any parameter.
		for (int i = 0; i < Outcomes.Length; i++)
		{
			HackingOperationOutcomeDefinition hackingOperationOutcomeDefinition = Outcomes[i];
			if (hackingOperationOutcomeDefinition.MayUseParameter && !hackingOperationOutcomeDefinition.CheckParameter(hackingEmpire, target, parameter, failureInfos))
			{
				return false;
			}
		}
		return true;
	}
}
