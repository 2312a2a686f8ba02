/*
 * Defines a ground battle strategy loaded from XML as a datatable element: the opponent it applies
 * to, its prerequisites, its own effect descriptor references and a list of invasion effects, one
 * per opponent. Descriptor references are resolved to SimulationDescriptor arrays on first access
 * and cached in private fields. GetDescriptors flattens the strategy's own descriptors and the
 * descriptors of every invasion effect into one sequence. PostDeserialization replaces missing
 * invasion data with empty arrays after loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
public class GroundBattleStrategyDefinition : DatatableElement, IPrerequisiteProvider, IDescriptorEffectProvider
{
	/// <summary>
	/// Groups effect descriptor references under an opponent, and its EffectDescriptors uses the
	/// same lazy lookup as the outer class.
	/// </summary>
	public class InvasionEffect
	{
		private SimulationDescriptor[] effectDescriptors;
		[XmlAttribute(Type = typeof(GroundBattleOpponent), AttributeName = "Opponent")]
		public GroundBattleOpponent Opponent
		{
			get;
			set;
		}
		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableEffectDescriptorReferences
		{
			get;
			set;
		}
		[XmlIgnore]
		public SimulationDescriptor[] EffectDescriptors
		{
			get
			{
				// Returns the cached array when it is set; otherwise it resolves the XML
				// references, passing the cache field by ref. While that field stays null, the
				// lookup runs again on every access.
				return this.effectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEffectDescriptorReferences, ref this.effectDescriptors);
			}
		}
	}
	public static readonly StaticString ReadOnlyDefaultClass = "ClassColonizedStarSystem";
	private SimulationDescriptor[] effectDescriptors;
	/// <summary>
	/// Always returns the shared ReadOnlyDefaultClass value, whatever the instance.
	/// </summary>
	public StaticString DefaultClass
	{
		get
		{
			return GroundBattleStrategyDefinition.ReadOnlyDefaultClass;
		}
	}
	[XmlAttribute(Type = typeof(GroundBattleOpponent), AttributeName = "Opponent")]
	public GroundBattleOpponent Opponent
	{
		get;
		set;
	}
	/// <summary>
	/// The XML element name decides which Prerequisite subtype is created for each entry.
	/// </summary>
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	[XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
	[XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
	public Prerequisite[] Prerequisites
	{
		get;
		set;
	}
	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableEffectDescriptorReferences
	{
		get;
		private set;
	}
	[XmlElement(Type = typeof(InvasionEffect), ElementName = "InvasionEffect")]
	public InvasionEffect[] InvasionEffects
	{
		get;
		private set;
	}
	[XmlIgnore]
	public SimulationDescriptor[] EffectDescriptors
	{
		get
		{
			return this.effectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEffectDescriptorReferences, ref this.effectDescriptors);
		}
	}
	/// <summary>
	/// Yields the strategy's own descriptors first, then the descriptors of each invasion effect in
	/// array order. Null arrays are skipped, so a strategy that has neither yields an empty
	/// sequence.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (this.EffectDescriptors != null)
		{
			int indexEffectDescriptor = 0;
			while (indexEffectDescriptor < this.EffectDescriptors.Length)
			{
				yield return this.EffectDescriptors[indexEffectDescriptor];
				indexEffectDescriptor++;
			}
		}
		if (this.InvasionEffects != null)
		{
			int indexInvasionEffect = 0;
			while (indexInvasionEffect < this.InvasionEffects.Length)
			{
				var invasionEffect = this.InvasionEffects[indexInvasionEffect];
				if (invasionEffect.EffectDescriptors != null)
				{
					int indexEffectDescriptor = 0;
					while (indexEffectDescriptor < invasionEffect.EffectDescriptors.Length)
					{
						yield return invasionEffect.EffectDescriptors[indexEffectDescriptor];
						indexEffectDescriptor++;
					}
				}
				indexInvasionEffect++;
			}
		}
		yield break;
	}
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// After this runs, InvasionEffects and the reference array of each effect are non-null,
		// though they may be empty.
		if (this.InvasionEffects == null)
		{
			this.InvasionEffects = new InvasionEffect[0];
		}
		else
		{
			for (int i = 0; i < this.InvasionEffects.Length; i++)
			{
				if (this.InvasionEffects[i].XmlSerializableEffectDescriptorReferences == null)
				{
					this.InvasionEffects[i].XmlSerializableEffectDescriptorReferences = new SimulationDescriptorReference[0];
				}
			}
		}
	}
}
