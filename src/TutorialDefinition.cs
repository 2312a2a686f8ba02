/*
 * Describes a tutorial as a quest whose start and visibility are gated by tutorial keys.
 * CheckStartKeys and CheckVisibilityKeys match context keys against the definition's keys.
 * Depending on the composition setting, they require all of those keys or any one of them.
 * PostDeserialization validates the quest shape and gathers both key lists into
 * RequiredTutorialKeys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class TutorialDefinition : QuestDefinition
{
	[XmlAttribute("Priority")]
	public int Priority;

	[XmlElement("StartKey")]
	public TutorialKey[] StartKeys;

	[XmlElement("VisibilityKey")]
	public TutorialKey[] VisibilityKeys;

	public List<TutorialKey> RequiredTutorialKeys = new List<TutorialKey>();

	/// <summary>
	/// These defaults match the DefaultValue attributes below; XmlSerializer does not set a
	/// property whose attribute is absent, so the constructor must supply them.
	/// </summary>
	public TutorialDefinition()
	{
		this.IsClosable = true;
		this.StartKeysComposition = TutorialDefinition.KeyComposition.All;
		this.VisibilityKeysComposition = TutorialDefinition.KeyComposition.Any;
	}

	[XmlAttribute]
	public TutorialDefinition.TutorialPopupLayer Layer { get; set; }

	[XmlAttribute]
	[DefaultValue(TutorialDefinition.KeyComposition.All)]
	public TutorialDefinition.KeyComposition StartKeysComposition { get; set; }

	[XmlAttribute]
	[DefaultValue(TutorialDefinition.KeyComposition.Any)]
	public TutorialDefinition.KeyComposition VisibilityKeysComposition { get; set; }

	[DefaultValue(true)]
	[XmlAttribute]
	public bool IsClosable { get; private set; }

	[XmlAttribute]
	public TutorialLevel MinimumTutorialLevel { get; private set; }

	public bool CheckStartKeys(StaticString[] keys)
	{
		return TutorialDefinition.CheckKeys(this.StartKeys, keys, this.StartKeysComposition);
	}

	public bool CheckVisibilityKeys(StaticString[] keys)
	{
		return TutorialDefinition.CheckKeys(this.VisibilityKeys, keys, this.VisibilityKeysComposition);
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Asserts a Solo triggering context, no step choices and exactly one objective set per
		// step.
		Data.Assert(this.QuestTriggeringContext.Type == QuestTriggeringContextType.Solo, "{0} must be Solo", new object[]
		{
			this.Name
		});
		for (int i = 0; i < this.Steps.Length; i++)
		{
			Data.Assert(this.Steps[i].Choice == null, "{0} must not contain choices", new object[]
			{
				this.Name
			});
			Data.Assert(this.Steps[i].ObjectiveSets != null && this.Steps[i].ObjectiveSets.Length == 1);
		}
		// Start keys come first, then visibility keys; the list is appended to, not reset, on each
		// call.
		if (this.StartKeys != null)
		{
			this.RequiredTutorialKeys.AddRange(this.StartKeys);
		}
		if (this.VisibilityKeys != null)
		{
			this.RequiredTutorialKeys.AddRange(this.VisibilityKeys);
		}
	}

	private static bool CheckKeys(TutorialKey[] definitionKeys, StaticString[] contextKeys, TutorialDefinition.KeyComposition composition)
	{
		// Null or empty definition keys impose no condition, so the check passes.
		if (definitionKeys == null || definitionKeys.Length == 0)
		{
			return true;
		}
		switch (composition)
		{
		// All fails at the first key not found in the context keys, while Any succeeds at the
		// first key that is found. E.g. keys A and B against context [A]: All gives false, Any
		// gives true.
		case TutorialDefinition.KeyComposition.All:
			for (int i = 0; i < definitionKeys.Length; i++)
			{
				TutorialKey tutorialKey = definitionKeys[i];
				if (!tutorialKey.Contains(contextKeys))
				{
					return false;
				}
			}
			return true;
		case TutorialDefinition.KeyComposition.Any:
			for (int j = 0; j < definitionKeys.Length; j++)
			{
				TutorialKey tutorialKey2 = definitionKeys[j];
				if (tutorialKey2.Contains(contextKeys))
				{
					return true;
				}
			}
			return false;
		default:
			throw new ArgumentOutOfRangeException("composition");
		}
	}

	public enum TutorialPopupLayer
	{
		UnderScreens,
		FleetsScreen,
		AboveScreens,
		AboveNotifications,
		AboveModalWindows
	}

	public enum KeyComposition
	{
		Any,
		All
	}
}
