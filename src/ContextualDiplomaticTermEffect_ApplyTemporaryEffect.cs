/*
 * Starts a temporary effect on the choosing empire, the other empire or the context entity, and
 * records it as an active contextual effect. The effect definition is resolved by name from an XML
 * reference. The older overloads that take firstEmpire or a parameter forward to the
 * exchange-based overloads with no exchange, and the only parameter ever offered is null. Titles
 * come from parsing the definition's descriptors and filling each one with the target's name and,
 * for display, a duration scaled by the choosing empire's game speed.
 */
using Cyrotor;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

public class ContextualDiplomaticTermEffect_ApplyTemporaryEffect : ContextualDiplomaticTermSubDynamicEffect
{
	/// <summary>
	/// Cached result of resolving XmlSerializableTemporaryEffectReference, filled on the first read
	/// of TemporaryEffectDefinition.
	/// </summary>
	private TemporaryEffectDefinition temporaryEffectDefinition;

	[XmlIgnore]
	public override bool RequiresValidContext
	{
		// Only a Context target needs a context entity, because ApplyEffect attaches the effect to
		// that entity itself.
		get
		{
			return Target == TemporaryEffectTargetType.Context;
		}
	}

	[XmlAttribute]
	public TemporaryEffectTargetType Target { get; private set; }

	[XmlIgnore]
	public TemporaryEffectDefinition TemporaryEffectDefinition
	{
		get
		{
			// Resolved lazily and kept. If resolution gives null, the lookup runs again on the
			// next read.
			if (temporaryEffectDefinition == null)
			{
				temporaryEffectDefinition = XmlNamedReference.GetInstanceFromXmlReference<TemporaryEffectDefinition>(XmlSerializableTemporaryEffectReference, ref temporaryEffectDefinition);
			}
			return temporaryEffectDefinition;
		}
	}

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "TemporaryEffectReference")]
	public XmlNamedReference XmlSerializableTemporaryEffectReference { get; set; }

	/// <summary>
	/// Every parameter is accepted, and the only one ever offered is null.
	/// </summary>
	public override bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter)
	{
		return true;
	}

	public override void FillAvailableParameters(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, List<object> parameters)
	{
		// A single null entry, so the term has exactly one option and its parameter is never read.
		parameters.Add(null);
	}

	public override void FillEffectDescriptions(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter, List<string> effectDescriptions)
	{
		// Forwards with no exchange and no choice, which the overload below does not read.
		ContextualDiplomaticExchange exchange = null;
		FillEffectDescriptions(exchange, null, empireWithChoice, otherEmpire, context, effectDescriptions);
	}

	public override void ApplyEffect(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter)
	{
		// Forwards with no exchange. The firstEmpire and parameter arguments are dropped.
		ContextualDiplomaticExchange exchange = null;
		ApplyEffect(exchange, empireWithChoice, otherEmpire, context);
	}

	public override string GetLocalizedTitle(Empire empireWithChoice, Empire otherEmpire, object parameter, IGameEntity context)
	{
		// The title shown for the term includes the scaled duration, while the title stored by
		// ApplyEffect leaves it out.
		return GetLocalizedTitle(empireWithChoice, otherEmpire, context, displayDuration: true);
	}

	private string GetLocalizedTitle(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, bool displayDuration)
	{
		string durationText = string.Empty;
		if (displayDuration)
		{
			// The duration is scaled by the choosing empire's game speed and rounded up. A
			// definition duration of 5 with a multiplier of 1.5 gives 7.5, shown as 8.
			float gameSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
			int duration = (int)Math.Ceiling(TemporaryEffectDefinition.Duration * gameSpeedMultiplier);
			durationText = EffectDescription.BuildDurationString(duration);
		}
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		List<EffectDescription> effectDescriptions = new List<EffectDescription>();
		// The definition's descriptors are parsed into effectDescriptions, with DefaultClass
		// handed to the parser.
		simulationEffectParser.ParseSimulationDescriptors(TemporaryEffectDefinition.Descriptors, ref effectDescriptions, TemporaryEffectDefinition.DefaultClass);
		// The choosing empire gets an empty name, the other empire gets its localized name, and a
		// context gets its ILocalizedNameProvider name. A null context leaves the name null.
		string targetName = null;
		switch (Target)
		{
		case TemporaryEffectTargetType.CurrentEmpire:
			targetName = string.Empty;
			break;
		case TemporaryEffectTargetType.OtherEmpire:
			targetName = otherEmpire.LocalizedName;
			break;
		case TemporaryEffectTargetType.Context:
			if (context != null)
			{
				ILocalizedNameProvider localizedNameProvider = context as ILocalizedNameProvider;
				Game.AssertNotNull(localizedNameProvider);
				targetName = localizedNameProvider.LocalizedName;
			}
			break;
		}
		StringBuilder stringBuilder = new StringBuilder();
		// Each entry is written into the one builder with the name and duration filled in. Line
		// breaks go only between entries, so three entries give two breaks and no trailing
		// newline.
		for (int i = 0; i < effectDescriptions.Count; i++)
		{
			EffectDescription effectDescription = effectDescriptions[i];
			effectDescription.ReplaceOn(targetName, durationText, stringBuilder);
			if (i < effectDescriptions.Count - 1)
			{
				stringBuilder.AppendLine();
			}
		}
		return stringBuilder.ToString();
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfDevelopment departmentOfDevelopment;
		DepartmentOfForeignAffairs departmentOfForeignAffairs;
		Cyrotor.Unity.Simulation.SimulationObjectWrapper target;
		// Picks the empire whose departments start and record the effect, and the object the
		// effect runs on. For a Context target the departments come from the context's owning
		// empire, while the effect is attached to the context itself. A value outside the enum
		// throws.
		switch (Target)
		{
		case TemporaryEffectTargetType.CurrentEmpire:
			departmentOfDevelopment = empireWithChoice.GetAgency<DepartmentOfDevelopment>();
			departmentOfForeignAffairs = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
			target = empireWithChoice;
			break;
		case TemporaryEffectTargetType.OtherEmpire:
			departmentOfDevelopment = otherEmpire.GetAgency<DepartmentOfDevelopment>();
			departmentOfForeignAffairs = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
			target = otherEmpire;
			break;
		case TemporaryEffectTargetType.Context:
		{
			IEmpireProvider empireProvider = context as IEmpireProvider;
			Game.AssertNotNull(empireProvider);
			departmentOfDevelopment = empireProvider.Empire.GetAgency<DepartmentOfDevelopment>();
			departmentOfForeignAffairs = empireProvider.Empire.GetAgency<DepartmentOfForeignAffairs>();
			target = context as Cyrotor.Unity.Simulation.SimulationObjectWrapper;
			Game.AssertNotNull(target);
			break;
		}
		default:
			throw new ArgumentException("TemporaryEffectTargetType");
		}
		Game.AssertNotNull(departmentOfDevelopment);
		// The returned effect supplies the remaining turn count recorded below.
		TemporaryEffect temporaryEffect = departmentOfDevelopment.StartTemporaryEffect(TemporaryEffectDefinition, target);
		// The stored title omits the duration, since the remaining turn count is recorded next to
		// it.
		string description = GetLocalizedTitle(empireWithChoice, otherEmpire, context, displayDuration: false);
		// The effect is registered in the foreign affairs department picked above, with
		// otherEmpire as the counterpart.
		departmentOfForeignAffairs.AddActiveContextualEffect(otherEmpire, ActiveContextualDiplomacyEffectType.TemporaryEffect, description, temporaryEffect.RemainingTurns);
	}

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		// Passes a null parameter, so this description includes the scaled duration.
		effectDescriptions.Add(GetLocalizedTitle(empireWithChoice, otherEmpire, null, context));
	}

	/// <summary>
	/// Who receives the effect: the choosing empire, the other empire, or the context entity, which
	/// must also provide an owning empire.
	/// </summary>
	public enum TemporaryEffectTargetType
	{
		CurrentEmpire,
		OtherEmpire,
		Context
	}
}
