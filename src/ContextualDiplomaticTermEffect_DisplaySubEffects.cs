/*
 * Adds its own localized description, then the descriptions of every non-hidden effect in each
 * choice of the resulting term. It applies nothing itself.
 */
using Cyrotor;
using Cyrotor.Unity.Localization;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ContextualDiplomaticTermEffect_DisplaySubEffects : ContextualDiplomaticTermEffect
{
	[XmlIgnore]
	public StaticString Description { get; private set; }

	[XmlAttribute("Description")]
	public string XmlSerializableDescription
	{
		get
		{
			return Description;
		}
		private set
		{
			Description = value;
		}
	}

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		effectDescriptions.Add(AgeLocalizer.Instance.LocalizeString(Description));
		// Without a resulting term, only the term's own description is added.
		if (choice.ResultingTermDefinition != null)
		{
			for (int i = 0; i < choice.ResultingTermDefinition.Choices.Length; i++)
			{
				ContextualDiplomaticTermChoice contextualDiplomaticTermChoice = choice.ResultingTermDefinition.Choices[i];
				for (int j = 0; j < contextualDiplomaticTermChoice.Effects.Length; j++)
				{
					if (!contextualDiplomaticTermChoice.Effects[j].Hidden)
					{
						// The two empires are swapped, so each nested effect is described with
						// otherEmpire as the empire making the choice.
						contextualDiplomaticTermChoice.Effects[j].FillEffectDescriptions(exchange, contextualDiplomaticTermChoice, otherEmpire, empireWithChoice, context, effectDescriptions);
					}
				}
			}
		}
	}

	/// <summary>
	/// Display only: the nested effects are not applied here.
	/// </summary>
	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
	}
}
