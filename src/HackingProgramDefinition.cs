/*
 * Describes a hacking program loaded from XML, decides whether an empire may launch it at a
 * target, and has subclasses build the runtime HackingProgram through GenerateProgram.
 * CanBeLaunched runs its checks in a fixed order and stops at the first failure: hacking
 * availability, CheckTarget, CheckContext, CheckPrerequisites, processing power, then the
 * one-per-target rule. Each failure can append a reason to an optional failureInfos list.
 * PostDeserialization must run after the XML load. It replaces absent self, target and
 * target-hacker reference arrays with empty ones and derives UnlockDescriptorName from the
 * prerequisites. Descriptor arrays are resolved from their XML references on first read and then
 * kept in private fields.
 */
#region Using declarations

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

public abstract class HackingProgramDefinition : UnlockDatatableElement,
	IPrerequisiteProvider, IDescriptorEffectProvider, IDescriptorEffectSetProvider
{
	#region Constants
	/// <summary>
	/// The kind of object a program must be aimed at; CheckTarget switches on it. Planet has no
	/// case there, so the base check accepts any target for Planet programs.
	/// </summary>
	public enum HackingTargetType
	{
		None,
		ColonizedStarSystem,
		HackingOperation,
		EnemyHackingOperation,
		Planet,
	}

	public enum TargetHackedDescriptorApplicationRule
	{
		Always,
		OnlyMe,
		OnlyOthers,
	}

	/// <summary>
	/// The flag looked for among PathPrerequisite flags in PostDeserialization; the first path
	/// prerequisite that carries it supplies UnlockDescriptorName.
	/// </summary>
	private static readonly StaticString UnlockPrerequisite = (StaticString)"UnlockPrerequisite";
	#endregion


	#region Fields
	/// <summary>
	/// One context shared by every definition; CheckPrerequisites locks on it and clears and
	/// refills it on each call, so any other use has to take the same lock.
	/// </summary>
	private static readonly PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

	/// <summary>
	/// Caches for the resolved descriptor arrays; each stays null until its property is first read.
	/// </summary>
	private SimulationDescriptor[] descriptors;
	private SimulationDescriptor[] selfDescriptors;
	private SimulationDescriptor[] targetHackerDescriptors;
	private SimulationDescriptor[] targetDescriptors;
	#endregion


	#region Constructors
	protected HackingProgramDefinition()
	{
	}
	#endregion


	#region Properties
	/// <summary>
	/// CanBeLaunched compares this to the initiator's EmpireProcessingPowerStock and fails only
	/// when the stock is strictly lower: a stock of 5 passes an allocation of 5 and fails one of
	/// 5.5.
	/// </summary>
	[XmlAttribute("ProcessingPowerAllocation", Type = typeof(float))]
	[DefaultValue(0.0f)]
	public float ProcessingPowerAllocation { get; set; }

	/// <summary>
	/// This allocate the program without checking if the player has enough processing power.
	/// </summary>
	[XmlAttribute("DoNotCheckAllocation", Type = typeof(bool))]
	[DefaultValue(false)]
	public bool DoNotCheckAllocation { get; set; }

	/// <summary>
	/// When this or IsValidForPirateLair is true, PostDeserialization logs a data error if no
	/// UnlockDescriptorName could be derived.
	/// </summary>
	[XmlAttribute("IsValidForMinorEmpire", Type = typeof(bool))]
	[DefaultValue(false)]
	public bool IsValidForMinorEmpire { get; set; }

	[XmlAttribute("IsValidForPirateLair", Type = typeof(bool))]
	[DefaultValue(false)]
	public bool IsValidForPirateLair { get; set; }

	/// <summary>
	/// Only relevant for programs that uses hacking operations to be launched. Defines whether the simulation descriptors on the selfdescriptor of this program will apply when the program target is hacked by an operation from the program initiator or not.
	/// </summary>
	[XmlAttribute("TargetHackerDescriptorApplicationRule", Type = typeof(TargetHackedDescriptorApplicationRule))]
	[DefaultValue(TargetHackedDescriptorApplicationRule.Always)]
	public TargetHackedDescriptorApplicationRule TargetHackerRule { get; set; }

	/// <summary>
	/// Set to true to have the program icon hidden in the UI.
	/// </summary>
	[XmlAttribute("Hidden", Type = typeof(bool))]
	[DefaultValue(false)]
	public bool Hidden { get; set; }

	/// <summary>
	/// Set to true to prevent one empire from having multiple instances of this program reference the same target at the same time.
	/// </summary>
	[XmlAttribute("OnlyOnePerTarget", Type = typeof(bool))]
	[DefaultValue(false)]
	public bool OnlyOnePerTarget { get; set; }

	/// <summary>
	/// Each prerequisite class maps to its own XML element name; the array is null when none are
	/// given, which CheckPrerequisites treats as passing.
	/// </summary>
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	[XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
	[XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
	[XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
	public Prerequisite[] Prerequisites { get; private set; }


	/// <summary>
	/// These elements sit directly under the definition, unlike the three wrapped lists below, and
	/// PostDeserialization does not replace a null here with an empty array.
	/// </summary>
	[XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
	[DefaultValue(null)]
	public SimulationDescriptorReference[] XmlSerializableDescriptorReferences { get; private set; }

	/// <summary>
	/// These simulation descriptors will apply to the empire that initiated this program.
	/// </summary>
	[XmlArray(ElementName = "SelfDescriptors")]
	[XmlArrayItem(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
	[DefaultValue(null)]
	public SimulationDescriptorReference[] XmlSerializableSelfDescriptorReferences { get; private set; }

	/// <summary>
	/// Only relevant for programs that uses hacking operations to be launched. These simulation descriptors will apply to the empire whose target has been hacked by a hacking operation whose initiator is the initiator of this program.
	/// Whether the simulation descriptors on these descriptors will apply perticularly to the "target hacker" or all other empires depends on the value of the "TargetHackerDescriptorApplicationRule" property. If the value of that property is "Always", they will always apply to the target hacker.
	/// The simulation objects these descriptors target depends on the target type of the invoker program.
	/// </summary>
	[XmlArray(ElementName = "TargetHackerDescriptors")]
	[XmlArrayItem(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
	[DefaultValue(null)]
	public SimulationDescriptorReference[] XmlSerializableTargetHackerDescriptorReferences { get; private set; }

	/// <summary>
	/// These simulation descriptors will apply to the program target if this program successfully targets someone.
	/// The simulation objects these descriptors target depends on the target type of the invoker program.
	/// </summary>
	[XmlArray(ElementName = "TargetDescriptors")]
	[XmlArrayItem(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
	[DefaultValue(null)]
	public SimulationDescriptorReference[] XmlSerializableTargetDescriptorReferences { get; private set; }


	/// <summary>
	/// Gets the simulation descriptors all at once.
	/// </summary>
	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// Passes the cache field by ref so the helper can store the resolved array there; once
			// the field is non-null, later reads return it without resolving again. The three
			// properties below follow the same pattern.
			return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlIgnore]
	public SimulationDescriptor[] SelfDescriptors
	{
		get
		{
			return this.selfDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSelfDescriptorReferences, ref this.selfDescriptors);
		}
	}

	[XmlIgnore]
	public SimulationDescriptor[] TargetHackerDescriptors
	{
		get
		{
			return this.targetHackerDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableTargetHackerDescriptorReferences, ref this.targetHackerDescriptors);
		}
	}

	[XmlIgnore]
	public SimulationDescriptor[] TargetDescriptors
	{
		get
		{
			return this.targetDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableTargetDescriptorReferences, ref this.targetDescriptors);
		}
	}

	/// <summary>
	/// The base definition targets colonized star systems; the reroute definition overrides this to
	/// HackingOperation.
	/// </summary>
	[XmlIgnore]
	public virtual HackingTargetType TargetType { get { return HackingTargetType.ColonizedStarSystem; } }

	/// <summary>
	/// While this is false, CanBeLaunched skips CheckContext even when the caller sets
	/// checkContext.
	/// </summary>
	[XmlIgnore]
	public virtual bool RequiresContext { get { return false; } }

	[XmlIgnore]
	public virtual StaticString DefaultClass { get { return (StaticString)"ClassEmpire"; } }

	/// <summary>
	/// This is the name of the descriptor that this program requires for activation. Not all programs need it.
	/// </summary>
	[XmlIgnore]
	public virtual StaticString UnlockDescriptorName { get; private set; }

	/// <summary>
	/// The reason added when the OnlyOnePerTarget check finds a duplicate; subclasses override it
	/// so the message fits their kind of target.
	/// </summary>
	[XmlIgnore]
	public virtual StaticString ProgramAlreadyPresentOnTargetFailureFlag { get { return FailureFlags.ProgramAlreadyPresentOnThisNode; } }

	/// <summary>
	/// Uses the enum's declaration order: None is 0, ColonizedStarSystem 1 and Planet 4.
	/// </summary>
	[XmlIgnore]
	public int TargetTypeInt { get { return (int)this.TargetType; } }
	#endregion

	
	#region Methods
	/// <summary>
	/// Builds the runtime program bound to this definition, initiator, target and context; the
	/// place-viewer offense subclass returns null here.
	/// </summary>
	public abstract HackingProgram GenerateProgram(GameEntityGUID guid, Empire initiator, IHackingProgramTarget target, HackingProgramContext context);

	/// <summary>
	/// Offense definitions override this to return true.
	/// </summary>
	public virtual bool GetIsOffensiveProgram()
	{
		return false;
	}

	/// <summary>
	/// failureInfos may be null. Because each failing check returns at once, only the first failing
	/// group of checks adds reasons.
	/// </summary>
	public virtual bool CanBeLaunched(Empire initiator, IHackingProgramTarget target, HackingProgramContext context = null, bool checkContext = false, List<FailureInfo> failureInfos = null)
	{
		IHackingService hackingService = Services.GetService<IHackingService>();
		Game.AssertNotNull(hackingService);
		// Returns without adding a failure reason when hacking is unavailable.
		if (hackingService.IsHackingAvailable == false)
		{
			return false;
		}

		// A null target skips CheckTarget entirely, so the target-type rules only constrain
		// non-null targets.
		if (target != null && this.CheckTarget(initiator, target, failureInfos) == false)
		{
			return false;
		}

		// CheckContext runs only when the definition needs a context and the caller asks for the
		// check; the default checkContext of false skips it.
		if (this.RequiresContext && checkContext == true && this.CheckContext(initiator, target, context, failureInfos) == false)
		{
			return false;
		}

		if (this.CheckPrerequisites(initiator, failureInfos) == false)
		{
			return false;
		}

		// DoNotCheckAllocation lets the program launch whatever the processing power stock is.
		if (this.DoNotCheckAllocation == false)
		{
			float processingPowerStock = initiator.GetPropertyValue(SimulationProperties.Empire.EmpireProcessingPowerStock);
			if (processingPowerStock < this.ProcessingPowerAllocation)
			{
				FailureInfo.Add(FailureFlags.NotEnoughProcessingPower, failureInfos);
				return false;
			}
		}

		// A duplicate needs both the same definition instance and the same target object, compared
		// by reference. Another definition aimed at the same target does not block this one.
		if (this.OnlyOnePerTarget == true && target != null)
		{
			ReadOnlyCollection<HackingProgram> hackingPrograms = hackingService.GetEmpireHackingPrograms(initiator);
			for (int i = 0; i < hackingPrograms.Count; i++)
			{
				HackingProgram hackingProgram = hackingPrograms[i];
				if (ReferenceEquals(hackingProgram.Definition, this) == true && ReferenceEquals(hackingProgram.Target, target))
				{
					FailureInfo.Add(this.ProgramAlreadyPresentOnTargetFailureFlag, failureInfos);
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Returns false without a reason for a None program that is given a target. Every other
	/// rejection adds ConstructionFlags.Discard.
	/// </summary>
	public virtual bool CheckTarget(Empire initiator, IHackingProgramTarget target, List<FailureInfo> failureInfos = null)
	{
		switch (this.TargetType)
		{
			case HackingTargetType.None:
				if (target != null)
				{
					return false;
				}
				break;

			// Needs a ColonizedStarSystem whose node the initiator sees at least at Marked level.
			case HackingTargetType.ColonizedStarSystem:
				{
					ColonizedStarSystem colonizedStarSystem = target as ColonizedStarSystem;
					if (colonizedStarSystem == null)
					{
						FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
						return false;
					}

					if (colonizedStarSystem.Node.Visibility[initiator] < EntityVisibility.Layer.Marked)
					{
						FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
						return false;
					}

					// Hidden or ghost systems must also be seen as Exposed, so a visible node
					// alone is not enough for them.
					if (colonizedStarSystem.IsHiddenSystem == true || colonizedStarSystem.State == StarSystemState.Ghost)
					{
						if (colonizedStarSystem.Visibility[initiator] < EntityVisibility.Layer.Exposed)
						{
							FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
							return false;
						}
					}
				}
				break;

			// HackingOperation accepts only the initiator's own operations, matched by
			// EmpireIndex; EnemyHackingOperation below accepts only other empires' operations.
			case HackingTargetType.HackingOperation:
				{
					HackingOperation hackingOperation = target as HackingOperation;
					if (hackingOperation == null)
					{
						FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
						return false;
					}

					if (hackingOperation.EmpireIndex != initiator.EmpireIndex)
					{
						FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
						return false;
					}
				}
				break;

			case HackingTargetType.EnemyHackingOperation:
				{
					HackingOperation hackingOperation = target as HackingOperation;
					if (hackingOperation == null)
					{
						FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
						return false;
					}

					if (hackingOperation.EmpireIndex == initiator.EmpireIndex)
					{
						FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
						return false;
					}
				}
				break;
		}

		return true;
	}

	/// <summary>
	/// The base only rejects a null context; overrides call this first and then check the context's
	/// shape.
	/// </summary>
	public virtual bool CheckContext(Empire initiator, IHackingProgramTarget target, HackingProgramContext context, List<FailureInfo> failureInfos = null)
	{
		if (context == null)
		{
			FailureInfo.Add(FailureFlags.ErrorMissingContext, failureInfos);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Yields lazily: first Descriptors, then SelfDescriptors. Target and target-hacker descriptors
	/// are not included.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for (int indexDescriptor = 0; indexDescriptor < this.Descriptors.Length; indexDescriptor++)
		{
			yield return this.Descriptors[indexDescriptor];
		}
		for (int indexDescriptor = 0; indexDescriptor < this.SelfDescriptors.Length; indexDescriptor++)
		{
			yield return this.SelfDescriptors[indexDescriptor];
		}
	}

	/// <summary>
	/// Only the HackingProgram effect set is served; any other request logs an error and returns
	/// null. The list holds zero to two sets, and empty descriptor arrays are left out.
	/// </summary>
	public virtual List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
	{
		if (demandedSet != PanelFeatureEffectsSets.EffectSet.HackingProgram)
		{
			Gui.LogError("A HackingProgramDefinition cannot provide '{0}' descriptor sets.", demandedSet);
			return null;
		}

		List<DescriptorEffectSet> descriptorEffectSets = new List<DescriptorEffectSet>();

		if (this.TargetHackerDescriptors.Length > 0)
		{
			// Target-hacker effects are labelled for the empire class and target effects for the
			// star system class, whatever TargetType is.
			descriptorEffectSets.Add(new DescriptorEffectSet("%OnEmpireHackingThisNode", "ClassEmpire", this.TargetHackerDescriptors));
		}

		if (this.TargetDescriptors.Length > 0)
		{
			descriptorEffectSets.Add(new DescriptorEffectSet("%OnHackingTarget", "ClassStarSystem", this.TargetDescriptors));
		}

		return descriptorEffectSets;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();

		// Replacing null with empty arrays keeps later property reads and Length checks from
		// seeing null.
		if (this.XmlSerializableSelfDescriptorReferences == null)
		{
			this.XmlSerializableSelfDescriptorReferences = new SimulationDescriptorReference[0];
		}

		if (this.XmlSerializableTargetDescriptorReferences == null)
		{
			this.XmlSerializableTargetDescriptorReferences = new SimulationDescriptorReference[0];
		}

		if (this.XmlSerializableTargetHackerDescriptorReferences == null)
		{
			this.XmlSerializableTargetHackerDescriptorReferences = new SimulationDescriptorReference[0];
		}

		if (this.Prerequisites != null)
		{
			// The loop ends as soon as a name is found. Given prerequisites
			// [TechnologyPrerequisite, PathPrerequisite A with UnlockPrerequisite,
			// PathPrerequisite B with UnlockPrerequisite], the name comes from A's
			// PrerequisiteContent and B is never read.
			for (int i = 0; i < this.Prerequisites.Length && StaticString.IsNullOrEmpty(this.UnlockDescriptorName); i++)
			{
				PathPrerequisite pathPrerequisite = this.Prerequisites[i] as PathPrerequisite;
				// Non-path prerequisites, and path prerequisites without flags, cannot supply the
				// unlock name.
				if (pathPrerequisite == null || pathPrerequisite.Flags == null)
				{
					continue;
				}

				for (int j = 0; j < pathPrerequisite.Flags.Length; j++)
				{
					if (pathPrerequisite.Flags[j] != HackingProgramDefinition.UnlockPrerequisite)
					{
						continue;
					}

					this.UnlockDescriptorName = pathPrerequisite.PrerequisiteContent;
					break;
				}
			}
		}
		// Minor-empire and pirate-lair programs are expected to name their unlock descriptor; only
		// an error is logged, and loading goes on.
		if (this.IsValidForMinorEmpire || this.IsValidForPirateLair)
		{
			if (StaticString.IsNullOrEmpty(this.UnlockDescriptorName))
			{
				Data.LogError("{0} {1} is a minor/pirate program but does not have a prerequisite with flag {2}",
				              this.GetType(),
				              this.Name,
				              HackingProgramDefinition.UnlockPrerequisite);
			}
		}
	}

	/// <summary>
	/// A null empire or a null Prerequisites array passes. Otherwise every prerequisite is
	/// evaluated with no early exit, so failureInfos receives each one that fails.
	/// </summary>
	public virtual bool CheckPrerequisites(Empire empire, List<FailureInfo> failureInfos = null)
	{
		if (empire == null)
		{
			return true;
		}

		if (this.Prerequisites == null)
		{
			return true;
		}

		bool validated = true;
		lock (prerequisiteContext)
		{
			// Clearing first keeps registrations from the previous call out of this one.
			// Registering the empire's simulation object under the interpreter context name makes
			// interpreter prerequisites evaluate against this empire.
			prerequisiteContext.Clear();
			prerequisiteContext.SimulationObject = empire;
			prerequisiteContext.Register(InterpreterContext.ContextName, empire.SimulationObject);

			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				Prerequisite prerequisite = this.Prerequisites[i];
				if (!PrerequisiteHelper.CheckPrerequisite(prerequisiteContext, prerequisite))
				{
					FailureInfo.Add(prerequisite, failureInfos);
					validated = false;
				}
			}
		}

		return validated;
	}
	#endregion
}
