/*
 * Tracks, per empire, timed effects that add simulation descriptors to objects, plus the names of
 * empire improvements already unlocked. DepartmentOfDevelopment starts effects from definitions,
 * either directly or through an OrderStartTemporaryEffect whose preprocessor checks the order and
 * whose processor starts the effect. It keeps the effects in a list and counts down their turns in
 * a turn-end pass. It ends an effect when the effect expires, when its context entity leaves the
 * repository, or, for relation effects, when the empire is integrated. Every start and end goes
 * through NotifyTemporaryEffectCollectionChange, which raises a game event for non-silent
 * definitions and the local collection-changed event. TemporaryEffect derives its targets by
 * evaluating the definition's simulation path against a context, adds or removes the definition's
 * descriptors on them, and saves enough state for OnLoadGame to rebuild the targets.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Pairs OrderStartTemporaryEffect with the name "StartTemporaryEffect", which is the prefix of the
/// private preprocessor and processor methods below.
/// </summary>
[OrderProcessor(typeof(OrderStartTemporaryEffect), "StartTemporaryEffect")]
[SerializationVersion(1u)]
public class DepartmentOfDevelopment : Agency
{
	/// <summary>
	/// Assigned in OnInitialize. The string overload of StartTemporaryEffect, the order
	/// preprocessor and GetTemporaryEffectDefinition all read it, so they need initialization to
	/// have run first.
	/// </summary>
	private IDatabase<TemporaryEffectDefinition> temporaryEffectDefinitionsDatabase;

	/// <summary>
	/// Names of improvements whose descriptors were added to the empire. TryUnlockEmpireImprovement
	/// checks this list so that a second unlock of the same name returns false.
	/// </summary>
	private List<StaticString> unlockedEmpireImprovements = new List<StaticString>();

	/// <summary>
	/// Created on first read of ActiveTemporaryEffects. It wraps temporaryEffects, so callers see
	/// later additions and removals but cannot modify the list.
	/// </summary>
	private ReadOnlyCollection<TemporaryEffect> readOnlyTemporaryEffetcs;

	/// <summary>
	/// Effects currently applied, in start order. Loops here that may remove entries walk it from
	/// the end, so a removal never shifts an index that is still to be visited.
	/// </summary>
	private List<TemporaryEffect> temporaryEffects = new List<TemporaryEffect>();

	private IGameEntityRepositoryService gameEntityRepositoryService;

	public DepartmentOfDevelopment(Empire owner) : base(owner)
	{
	}

	/// <summary>
	/// Raised for every add or remove passed to NotifyTemporaryEffectCollectionChange, even for
	/// silent definitions. Only the silent argument of the end methods suppresses it.
	/// </summary>
	public event CollectionChangeEventHandler OnTemporaryEffectCollectionChanged;

	public ReadOnlyCollection<TemporaryEffect> ActiveTemporaryEffects
	{
		get
		{
			if (readOnlyTemporaryEffetcs == null)
			{
				readOnlyTemporaryEffetcs = temporaryEffects.AsReadOnly();
			}
			return readOnlyTemporaryEffetcs;
		}
	}

	private Cyrotor.WeakReference<IEventService> EventService { get; set; }

	/// <summary>
	/// Returns false with no change when the name is already recorded or the prerequisites fail.
	/// Otherwise it adds every descriptor, refreshes the empire once and records the name.
	/// </summary>
	public bool TryUnlockEmpireImprovement(EmpireImprovementDefinition empireImprovement)
	{
		if (this.unlockedEmpireImprovements.Contains((StaticString)empireImprovement.Name))
		{
			return false;
		}
		if (!PrerequisiteHelper.CheckPrerequisites((Cyrotor.Unity.Simulation.SimulationObject)(SimulationObjectWrapper)this.empire, empireImprovement))
		{
			return false;
		}
		// All descriptors are added before the single Refresh, so the empire is recomputed once
		// rather than once per descriptor.
		SimulationDescriptor[] descriptors = empireImprovement.GetDescriptors();
		for (int i = 0; i < descriptors.Length; i++)
		{
			SimulationDescriptor item = descriptors[i];
			this.empire.AddDescriptor(item, false);
		}
		this.empire.Refresh(false);
		// The name is recorded only after the descriptors are applied, so a later call stops at
		// the Contains check.
		this.unlockedEmpireImprovements.Add(empireImprovement.Name);
		return true;
	}

	/// <summary>
	/// Throws NullReferenceException for a null or empty name and KeyNotFoundException for a name
	/// missing from the database. The created effect is not returned.
	/// </summary>
	public void StartTemporaryEffect(StaticString definitionName, SimulationObjectWrapper context, params object[] parameters)
	{
		if (StaticString.IsNullOrEmpty(definitionName))
		{
			throw new NullReferenceException("definitionName");
		}
		TemporaryEffectDefinition temporaryEffectDefinition = null;
		if (!this.temporaryEffectDefinitionsDatabase.TryGetValue(definitionName, out temporaryEffectDefinition))
		{
			throw new KeyNotFoundException((string)definitionName);
		}
		this.StartTemporaryEffect(temporaryEffectDefinition, context, parameters);
	}

	/// <summary>
	/// The duration multiplier is the empire's GameSpeedMultiplier, so Duration 5 at multiplier 1.5
	/// gives ceil(7.5) = 8 remaining turns. If CreateTemporaryEffect returns null, nothing is
	/// registered and null is returned.
	/// </summary>
	public TemporaryEffect StartTemporaryEffect(TemporaryEffectDefinition definition, SimulationObjectWrapper context, params object[] parameters)
	{
		if (definition == null)
		{
			throw new NullReferenceException("definition");
		}
		if (context == null)
		{
			throw new ArgumentException("context");
		}
		TemporaryEffect temporaryEffect = definition.CreateTemporaryEffect(context, this.empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier), parameters);
		if (temporaryEffect != null)
		{
			this.StartTemporaryEffect(temporaryEffect);
		}
		return temporaryEffect;
	}

	/// <summary>
	/// The effect is added to the list and applied before the notification. Listeners therefore
	/// already see it in ActiveTemporaryEffects with its descriptors on the targets.
	/// </summary>
	public void StartTemporaryEffect(TemporaryEffect temporaryEffect)
	{
		this.temporaryEffects.Add(temporaryEffect);
		temporaryEffect.ApplyEffects(true, true);
		this.empire.Refresh(false);
		this.NotifyTemporaryEffectCollectionChange(temporaryEffect, CollectionChangeAction.Add);
	}

	/// <summary>
	/// Ends every effect whose definition name equals effectName and whose Targets include target.
	/// When silent is true, both the game event and the local event are skipped.
	/// </summary>
	public void EndTemporaryEffectsAffectingTarget(StaticString effectName, Cyrotor.Unity.Simulation.SimulationObject target, bool silent = false)
	{
		for (int i = this.temporaryEffects.Count - 1; i >= 0; i--)
		{
			TemporaryEffect temporaryEffect = this.temporaryEffects[i];
			// The double negation keeps only effects whose definition name equals effectName.
			if (!(temporaryEffect.Definition.Name != effectName))
			{
				bool affectsTarget = false;
				for (int j = 0; j < temporaryEffect.Targets.Length; j++)
				{
					if (temporaryEffect.Targets[j] == target)
					{
						affectsTarget = true;
						break;
					}
				}
				if (affectsTarget)
				{
					temporaryEffect.ApplyEffects(false, true);
					this.temporaryEffects.Remove(temporaryEffect);
					if (!silent)
					{
						this.NotifyTemporaryEffectCollectionChange(temporaryEffect, CollectionChangeAction.Remove);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes the descriptors from each target with a refresh, refreshes the empire, and then
	/// drops the effect from the list. The repository-removal handler calls this with silent set to
	/// true.
	/// </summary>
	public void EndTemporaryEffect(TemporaryEffect effect, bool silent = false)
	{
		effect.ApplyEffects(false, true);
		this.empire.Refresh(false);
		this.temporaryEffects.Remove(effect);
		if (!silent)
		{
			this.NotifyTemporaryEffectCollectionChange(effect, CollectionChangeAction.Remove);
		}
	}

	/// <summary>
	/// Ends every TemporaryEffectRelation with notifications and leaves all other effects running.
	/// The loop walks backwards because EndTemporaryEffect removes from the list.
	/// </summary>
	public void OnEmpireIntegrated()
	{
		for (int i = this.temporaryEffects.Count - 1; i >= 0; i--)
		{
			TemporaryEffectRelation temporaryEffectRelation = this.temporaryEffects[i] as TemporaryEffectRelation;
			if (temporaryEffectRelation != null)
			{
				EndTemporaryEffect(temporaryEffectRelation);
			}
		}
	}

	public TemporaryEffectDefinition GetTemporaryEffectDefinition(StaticString definitionName)
	{
		TemporaryEffectDefinition temporaryEffectDefinition = this.temporaryEffectDefinitionsDatabase.GetValue(definitionName);
		return temporaryEffectDefinition;
	}

	/// <summary>
	/// Returns a new list of the non-null, non-Hidden effects whose Targets contain the given
	/// object. An empty list means none match.
	/// </summary>
	public List<TemporaryEffect> GetVisibleTemporaryEffectsOnSimulationObject(Cyrotor.Unity.Simulation.SimulationObject simulationObject)
	{
		List<TemporaryEffect> list = new List<TemporaryEffect>();
		for (int i = 0; i < this.ActiveTemporaryEffects.Count; i++)
		{
			TemporaryEffect temporaryEffect = this.ActiveTemporaryEffects[i];
			if (temporaryEffect != null)
			{
				if (temporaryEffect.Targets.Contains<Cyrotor.Unity.Simulation.SimulationObject>(simulationObject))
				{
					if (!temporaryEffect.Definition.Hidden)
					{
						list.Add(temporaryEffect);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// After the base dump, writes a header and then one line per effect: its index, its name
	/// padded to 40 characters, elapsed over total turns, and its targets. Duration 4 at multiplier
	/// 1 with RemainingTurns 1 prints 3/4.
	/// </summary>
	public override void DumpAsText(StringBuilder content, string indent)
	{
		base.DumpAsText(content, indent);
		if (this.ActiveTemporaryEffects.Count > 0)
		{
			content.AppendFormat("{0}[ActiveTemporaryEffects]\r\n", indent);
			for (int i = 0; i < this.ActiveTemporaryEffects.Count; i++)
			{
				TemporaryEffect temporaryEffect = this.ActiveTemporaryEffects[i];
				string effectTargetNames = string.Empty;
				for (int j = 0; j < temporaryEffect.Targets.Length; j++)
				{
					// Joins the target names with ", " and puts no separator before the first, so
					// targets A and B give "A, B".
					effectTargetNames += (j == 0 ? string.Empty : ", ") + (string)temporaryEffect.Targets[j].Name;
				}
				content.AppendFormat("{0} [{5}] {1,-40} {2}/{3} ({4})\r\n", new object[]
				{
					indent,
					temporaryEffect.Definition.Name,
					temporaryEffect.Definition.GetDuration(this.empire) - temporaryEffect.RemainingTurns,
					temporaryEffect.Definition.GetDuration(this.empire),
					effectTargetNames,
					i
				});
			}
		}
	}

	/// <summary>
	/// Writes the base bytes, then for each effect its index, name, remaining turns, duration and
	/// target names. No counts are written for effects or targets.
	/// </summary>
	public override byte[] DumpAsBytes()
	{
		MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			// BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix.
			binaryWriter.Write(base.DumpAsBytes());
			if (this.ActiveTemporaryEffects.Count > 0)
			{
				for (int i = 0; i < this.ActiveTemporaryEffects.Count; i++)
				{
					TemporaryEffect temporaryEffect = this.ActiveTemporaryEffects[i];
					binaryWriter.Write(i);
					binaryWriter.Write((string)temporaryEffect.Definition.Name);
					binaryWriter.Write(temporaryEffect.RemainingTurns);
					binaryWriter.Write(temporaryEffect.Definition.GetDuration(this.empire));
					for (int j = 0; j < temporaryEffect.Targets.Length; j++)
					{
						binaryWriter.Write((string)temporaryEffect.Targets[j].Name);
					}
				}
			}
		}
		// MemoryStream.ToArray still returns the contents after the using block has closed the
		// stream.
		byte[] dumpBytes = memoryStream.ToArray();
		memoryStream.Close();
		return dumpBytes;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// On load the list is replaced by the serializer's result.
		this.temporaryEffects = serializer.SerializeElement<TemporaryEffect>("TemporaryEffects", this.temporaryEffects, "TemporaryEffect", SerializationOption.DefaultList);
		if (versionProvider.GetVersionNumber() >= 1u)
		{
			// Saves older than version 1 keep the empty list created by the field initializer.
			this.unlockedEmpireImprovements = serializer.SerializeElement<StaticString>("EmpireImprovements", this.unlockedEmpireImprovements, "EmpireImprovement");
		}
	}

	/// <summary>
	/// Rejects the order with a warning when the definition name is unknown, when the target GUID
	/// is not in the repository, or when the entity is not a SimulationObjectWrapper.
	/// </summary>
	private bool StartTemporaryEffectPreprocessor(OrderStartTemporaryEffect order)
	{
		TemporaryEffectDefinition temporaryEffectDefinition;
		if (!this.temporaryEffectDefinitionsDatabase.TryGetValue(order.DefinitionName, out temporaryEffectDefinition))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TemporaryEffectDefinition '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.DefinitionName
			});
			return false;
		}
		IGameEntity gameEntity;
		if (!this.gameEntityRepositoryService.TryGetValue(order.TargetGUID, out gameEntity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.TargetGUID
			});
			return false;
		}
		SimulationObjectWrapper context = gameEntity as SimulationObjectWrapper;
		if (context == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a SimulationObjectWrapper.", new object[]
			{
				this.empire,
				order.GetType(),
				gameEntity
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Repeats the entity checks with error logs but does not recheck the definition. An unknown
	/// name therefore throws KeyNotFoundException from the string overload.
	/// </summary>
	private IEnumerator StartTemporaryEffectProcessor(OrderStartTemporaryEffect order)
	{
		IGameEntity gameEntity;
		if (!this.gameEntityRepositoryService.TryGetValue(order.TargetGUID, out gameEntity))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.TargetGUID
			});
			yield break;
		}
		SimulationObjectWrapper context = gameEntity as SimulationObjectWrapper;
		if (context == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a SimulationObjectWrapper.", new object[]
			{
				this.empire,
				order.GetType(),
				gameEntity
			});
			yield break;
		}
		// No parameters are passed, so a TemporaryEffectMinorRelationDefinition logs an error and
		// returns null, and no effect starts.
		this.StartTemporaryEffect(order.DefinitionName, context, new object[0]);
	}

	/// <summary>
	/// Runs the base initialization first, then loads the definition database and the event
	/// service. It registers the turn-end pass, listing "UpdateMinorRelationsSimulation" as the
	/// pass's dependency, and finally subscribes to repository changes.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.temporaryEffectDefinitionsDatabase = Databases.GetDatabase<TemporaryEffectDefinition>(false);
		this.EventService = Services.GetServiceWeakRef<IEventService>();
		Game.Assert((this.EventService.Target != null) && this.EventService.IsAlive);
		this.empire.RegisterPass("GameClientState_Turn_End", "UpdateTemporaryActions", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateTemporaryActions), new string[]
		{
			"UpdateMinorRelationsSimulation"
		});
		this.gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(this.gameEntityRepositoryService);
		this.gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
	}

	/// <summary>
	/// Disposes and drops every effect, then unsubscribes from the repository so the handler stops
	/// running for this agency.
	/// </summary>
	protected override void OnRelease()
	{
		base.OnRelease();
		this.EventService = null;
		if (this.temporaryEffects != null)
		{
			for (int i = 0; i < this.temporaryEffects.Count; i++)
			{
				this.temporaryEffects[i].Dispose();
			}
			this.temporaryEffects.Clear();
			this.temporaryEffects = null;
		}
		if (this.gameEntityRepositoryService != null)
		{
			this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
			this.gameEntityRepositoryService = null;
		}
	}

	/// <summary>
	/// After the base load, each effect rebuilds its context and targets. Effects whose OnLoadGame
	/// returns false are removed without applying descriptors or raising events.
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		for (int i = this.temporaryEffects.Count - 1; i >= 0; i--)
		{
			if (!this.temporaryEffects[i].OnLoadGame((Game)game, this.empire))
			{
				this.temporaryEffects.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Turn-end pass. Each effect loses one turn, and an effect whose count reaches 0 or below has
	/// its descriptors removed without per-target refresh and is dropped with a notification. An
	/// effect at 3 survives two passes and ends on the third.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UpdateTemporaryActions(string context, string name)
	{
		bool revertSimulationObjectWrapper = false;
		for (int i = this.temporaryEffects.Count - 1; i >= 0; i--)
		{
			TemporaryEffect temporaryEffect = this.temporaryEffects[i];
			int remainingTurns = temporaryEffect.RemainingTurns - 1;
			temporaryEffect.RemainingTurns = remainingTurns;
			if (remainingTurns <= 0)
			{
				temporaryEffect.ApplyEffects(false, false);
				this.temporaryEffects.Remove(temporaryEffect);
				this.NotifyTemporaryEffectCollectionChange(temporaryEffect, CollectionChangeAction.Remove);
				revertSimulationObjectWrapper = true;
			}
		}
		// A single empire refresh covers all the effects that expired in this pass, which is why
		// ApplyEffects is called with refresh off.
		if (revertSimulationObjectWrapper)
		{
			this.Empire.Refresh(false);
		}
		yield break;
	}

	/// <summary>
	/// The game event is raised only for non-silent definitions: Add raises Started and Remove
	/// raises Ended. The local event is raised for any action.
	/// </summary>
	private void NotifyTemporaryEffectCollectionChange(TemporaryEffect element, CollectionChangeAction action)
	{
		if (!element.Definition.Silent)
		{
			switch (action)
			{
			case CollectionChangeAction.Add:
				this.EventService.Target.Notify(new EventTemporaryEffectStarted(this.Empire, element));
				break;
			case CollectionChangeAction.Remove:
				this.EventService.Target.Notify(new EventTemporaryEffectEnded(this.Empire, element));
				break;
			}
		}
		if (this.OnTemporaryEffectCollectionChanged != null)
		{
			this.OnTemporaryEffectCollectionChanged(this, new CollectionChangeEventArgs(action, element));
		}
	}

	/// <summary>
	/// On an entity removal, silently ends every effect whose Context is that entity, whatever its
	/// targets are. Contexts that are not IGameEntity are never ended here.
	/// </summary>
	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		if (e.Action == GameEntityRepositoryChangeAction.Remove)
		{
			for (int i = this.temporaryEffects.Count - 1; i >= 0; i--)
			{
				TemporaryEffect temporaryEffect = this.temporaryEffects[i];
				if (temporaryEffect != null)
				{
					IGameEntity gameEntity = temporaryEffect.Context as IGameEntity;
					if (gameEntity != null && gameEntity.GUID == (GameEntityGUID)e.GameEntityGuid)
					{
						this.EndTemporaryEffect(temporaryEffect, true);
					}
				}
			}
		}
	}
}

public abstract class EventTemporaryEffect : EmpireEvent
{
	/// <summary>
	/// Passes an empty argument array to the base event and keeps the effect for its subclasses'
	/// ToString.
	/// </summary>
	protected EventTemporaryEffect(Cyrotor.Unity.Game.Empire empire, TemporaryEffect effect) : base(empire, new object[0])
	{
		this.Effect = effect;
	}

	public TemporaryEffect Effect { get; private set; }
}

public class EventTemporaryEffectEnded : EventTemporaryEffect
{
	public EventTemporaryEffectEnded(Cyrotor.Unity.Game.Empire empire, TemporaryEffect effect) : base(empire, effect)
	{
	}

	public override string ToString()
	{
		return string.Format("Effect '{0}' ended.", this.Effect.Definition.Name);
	}
}

public class EventTemporaryEffectStarted : EventTemporaryEffect
{
	public EventTemporaryEffectStarted(Cyrotor.Unity.Game.Empire empire, TemporaryEffect effect) : base(empire, effect)
	{
	}

	public override string ToString()
	{
		// The duration shown comes from GetDuration with the current multiplier, not from
		// RemainingTurns.
		return string.Format("Effect '{0}' started.\nIt will last for {1} turn(s).", this.Effect.Definition.Name, this.Effect.Definition.GetDuration(base.Empire as Empire));
	}
}

[SerializationVersion(1u)]
public class TemporaryEffect : ISerializable, System.IDisposable
{
	/// <summary>
	/// Set only by Dispose(true), so any later Dispose call returns at once.
	/// </summary>
	private bool disposed;

	/// <summary>
	/// Names of the targets recorded by SetContext. It is saved from version 1, and OnLoadGame uses
	/// it to keep only the objects that were targeted before saving.
	/// </summary>
	private List<StaticString> targetNames;

	/// <summary>
	/// Filled by SerializeAttributes on load. OnLoadGame looks up the context by this GUID when it
	/// is valid and otherwise uses the owning empire.
	/// </summary>
	private GameEntityGUID contextGuid = GameEntityGUID.Zero;

	public TemporaryEffect(TemporaryEffectDefinition definition, SimulationObjectWrapper context, float durationMultiplier)
	{
		this.Definition = definition;
		// Duration 3 at multiplier 0.5 gives ceil(1.5) = 2. SetContext runs last because it reads
		// Definition.Path.
		this.RemainingTurns = (int)Math.Ceiling((double)(definition.Duration * durationMultiplier));
		this.SetContext(context);
	}

	/// <summary>
	/// Leaves all state unset. The serialization methods and OnLoadGame fill it in.
	/// </summary>
	protected TemporaryEffect()
	{
	}

	public TemporaryEffectDefinition Definition { get; private set; }

	/// <summary>
	/// Null when there is no context, and then ApplyEffects does nothing.
	/// </summary>
	public Cyrotor.Unity.Simulation.SimulationObject[] Targets { get; private set; }

	public SimulationObjectWrapper Context { get; protected set; }

	public int RemainingTurns { get; set; }

	internal bool DisplayInDebugUI { get; set;}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);

		var context = this.Context as IGameEntity;
		// On save, writes the GUID of the context entity, or Zero when the context is not an
		// IGameEntity.
		this.contextGuid = serializer.SerializeAttribute<GameEntityGUID>("ContextGUID", context != null ? context.GUID : GameEntityGUID.Zero);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition is saved by reference and resolved against the TemporaryEffectDefinition
		// database on load.
		DatabaseElementSerializer<TemporaryEffectDefinition> databaseElementSerializer = new DatabaseElementSerializer<TemporaryEffectDefinition>(this.Definition, Databases.GetDatabase<TemporaryEffectDefinition>(false));
		this.Definition = serializer.SerializeElement<DatabaseElementSerializer<TemporaryEffectDefinition>>("TemporaryEffectDefinition", databaseElementSerializer);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			// Older saves leave targetNames null, so OnLoadGame keeps every validated object.
			this.targetNames = serializer.SerializeElement<StaticString>("TargetNames", this.targetNames);
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Resolves Context only when it is still null, so a subclass can set it first. It returns
	/// false when the path or the context is missing, and the caller then drops the effect. If the
	/// path yields A, B and C and the saved names are A and C, the targets become A and C.
	/// </summary>
	public virtual bool OnLoadGame(Game game, Empire empire)
	{
		if (this.Context == null)
		{
			if (contextGuid.IsValid)
			{
				var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (gameEntityRepositoryService.TryGetValue(contextGuid, out gameEntity))
				{
					Context = gameEntity as SimulationObjectWrapper;
					Game.Assert(Context != null, "Context is not of type SimulationObjectWrapper.");
				}
			}
			else
			{
				Context = empire;
			}
			if (Context == null)
			{
				Game.LogError("[TemporaryEffect] missing context for temporaryEffect {0} (context guid:{1})", Definition, contextGuid);
			}
		}
		if (this.Definition.Path == null || this.Context == null)
		{
			this.Targets = null;
			return false;
		}
		Cyrotor.Unity.Simulation.SimulationObject[] validatedObjects = this.Definition.Path.GetValidatedObjects(this.Context.SimulationObject);
		if (this.targetNames != null)
		{
			var targets = new List<Cyrotor.Unity.Simulation.SimulationObject>(validatedObjects);
			for (int i = targets.Count - 1; i >= 0; i--)
			{
				if (!this.targetNames.Contains(targets[i].Name))
				{
					targets.RemoveAt(i);
				}
			}
			this.Targets = targets.ToArray();
		}
		else
		{
			this.Targets = validatedObjects;
		}
		return true;
	}

	/// <summary>
	/// Does nothing for the same context. Otherwise it removes the descriptors from the old
	/// targets, recomputes the targets and applies the descriptors to the new ones. The empire is
	/// not refreshed and no event is raised.
	/// </summary>
	public void SwitchContext(SimulationObjectWrapper context)
	{
		if (context == this.Context)
		{
			return;
		}
		this.ApplyEffects(false, true);
		this.SetContext(context);
		this.ApplyEffects(true, true);
	}

	/// <summary>
	/// Adds or removes every definition descriptor on every target. Passing refreshContext as false
	/// lets the caller batch one refresh, as the turn-end pass does.
	/// </summary>
	public void ApplyEffects(bool active, bool refreshContext = true)
	{
		if (this.Targets == null)
		{
			return;
		}
		for (int i = 0; i < this.Targets.Length; i++)
		{
			Cyrotor.Unity.Simulation.SimulationObject simulationObject = this.Targets[i];
			if (active)
			{
				for (int j = 0; j < this.Definition.Descriptors.Length; j++)
				{
					simulationObject.AddDescriptor(this.Definition.Descriptors[j]);
				}
			}
			else
			{
				for (int j = 0; j < this.Definition.Descriptors.Length; j++)
				{
					simulationObject.RemoveDescriptor(this.Definition.Descriptors[j]);
				}
			}
			if (refreshContext)
			{
				simulationObject.Refresh();
			}
		}
	}

	/// <summary>
	/// A value of 1 or less makes the next turn-end pass end the effect.
	/// </summary>
	public void OverrideRemainingTurns(int remainingTurns)
	{
		this.RemainingTurns = remainingTurns;
	}

	/// <summary>
	/// With a context and a path, it recomputes the targets and their names. With a context but no
	/// path, both keep their previous values. With a null context, it clears the targets and
	/// empties the names while reusing the list.
	/// </summary>
	private void SetContext(SimulationObjectWrapper context)
	{
		this.Context = context;
		if (this.Context != null)
		{
			if (this.Definition.Path != null)
			{
				this.Targets = this.Definition.Path.GetValidatedObjects(this.Context.SimulationObject);
				this.targetNames = new List<StaticString>(this.Targets.Length);
				for (int i = 0; i < this.Targets.Length; i++)
				{
					this.targetNames.Add(this.Targets[i].Name);
				}
			}
		}
		else
		{
			Targets = null;
			if (this.targetNames == null)
			{
				this.targetNames = new List<StaticString>();
			}
			else
			{
				this.targetNames.Clear();
			}
		}
	}

	/// <summary>
	/// Drops the definition and nulls each slot of Targets. The array itself stays, so its length
	/// is unchanged. Calling with disposing false does nothing.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.Definition = null;
			if (this.Targets != null)
			{
				for (int i = 0; i < this.Targets.Length; i++)
				{
					this.Targets[i] = null;
				}
			}
			this.disposed = true;
		}
	}
}

public class TemporaryEffectDefinition : DatatableElement, ICategoryProvider, IDescriptorEffectProvider
{
	private SimulationDescriptor[] descriptors;

	public TemporaryEffectDefinition()
	{
	}

	[XmlAttribute("Silent")]
    [System.ComponentModel.DefaultValue(false)]
	public bool Silent { get; private set; }

	[XmlIgnore]
	public virtual StaticString Category { get; protected set; }

	/// <summary>
	/// XML reads and writes the category through this string, because the StaticString property is
	/// marked XmlIgnore.
	/// </summary>
	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return (string)this.Category;
		}
		set
		{
			this.Category = (StaticString)value;
		}
	}

	[XmlIgnore]
	public virtual StaticString SubCategory { get; protected set; }

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return (string)this.SubCategory;
		}
		set
		{
			this.SubCategory = (StaticString)value;
		}
	}

	[XmlIgnore]
	public Cyrotor.Unity.Simulation.SimulationPath Path { get; protected set;}

	/// <summary>
	/// The XML value is parsed into a SimulationPath when set. The getter calls ToString on Path.
	/// </summary>
	[XmlElement(Type = typeof(string), ElementName = "Path")]
	public string XmlSerializablePath
	{
		get
		{
			return this.Path.ToString();
		}
		set
		{
			this.Path = new Cyrotor.Unity.Simulation.SimulationPath(value);
		}
	}

	[XmlAttribute("Duration")]
	public int Duration { get; protected set; }

	[XmlAttribute("StopOnWar")]
    [System.ComponentModel.DefaultValue(false)]
	public bool StopOnWar { get; protected set; }

	[XmlAttribute("Hidden")]
    [System.ComponentModel.DefaultValue(true)]
	public bool Hidden { get; protected set; }

	public static readonly StaticString DefaultClassReadOnly = (StaticString)"ClassEmpire";

	/// <summary>
	/// Always returns "ClassEmpire".
	/// </summary>
	public StaticString DefaultClass
	{
		get
		{
			return DefaultClassReadOnly;
		}
	}

	[XmlIgnore]
	public Cyrotor.Unity.Simulation.SimulationDescriptor[] Descriptors
	{
		// Resolved from the XML references on first read and cached, so later changes to the
		// references are not seen.
		get
		{
			if (this.descriptors == null)
			{
				SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
			}
			return this.descriptors;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; protected set; }

	internal bool DisplayInDebugUI { get; set;}

	public virtual TemporaryEffect CreateTemporaryEffect(SimulationObjectWrapper context, float durationMultiplier, params object[] parameters)
	{
		TemporaryEffect result = new TemporaryEffect(this, context, durationMultiplier);
		return result;
	}

	public int GetDuration(Empire empire)
	{
		// Uses the same formula as the TemporaryEffect constructor. Duration 5 at multiplier 0.75
		// gives ceil(3.75) = 4. DumpAsText relies on this to compute elapsed turns.
		return (int)Math.Ceiling((double)((float)this.Duration * empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier)));
	}

	public IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
	{
		return this.Descriptors;
	}
}

public class TemporaryEffectMinorRelationDefinition : TemporaryEffectDefinition
{
	public TemporaryEffectMinorRelationDefinition()
	{
	}

	/// <summary>
	/// Expects a MajorEmpire as the first parameter and stores its Index. With no parameters it
	/// logs an error and returns null.
	/// </summary>
	public override TemporaryEffect CreateTemporaryEffect(SimulationObjectWrapper context, float durationMultiplier, params object[] parameters)
	{
		if (parameters.Length == 0)
		{
			Diagnostics.LogError("Cannot create a TemporaryEffectRelation without the empire parameter");
			return null;
		}
		MajorEmpire majorEmpire = parameters[0] as MajorEmpire;
		return new TemporaryEffectRelation(this, context, durationMultiplier, majorEmpire.Index);
	}
}

public class TemporaryEffectRelation : TemporaryEffect
{
	/// <summary>
	/// Index into game.Empires, used on load to find the major empire and rebuild the relation
	/// context.
	/// </summary>
	private int majorEmpireIndex;

	public TemporaryEffectRelation(TemporaryEffectDefinition definition, SimulationObjectWrapper context, float durationMultiplier, int majorEmpireIndex) : base(definition, context, durationMultiplier)
	{
		this.majorEmpireIndex = majorEmpireIndex;
	}

	public TemporaryEffectRelation()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.majorEmpireIndex = serializer.SerializeAttribute<int>("MajorEmpireIndex", this.majorEmpireIndex);
	}

	/// <summary>
	/// Refuses to load for a minor empire at or past Integration ownership. Otherwise it sets
	/// Context to the foreign-affairs relation wrapper before calling the base method, so the base
	/// skips the GUID lookup. It fails when no targets result.
	/// </summary>
	public override bool OnLoadGame(Game game, Empire empire)
	{
		var minorEmpire = empire as MinorEmpire;
		if (minorEmpire != null && minorEmpire.OwnershipType >= MinorEmpireOwnershipType.Integration)
		{
			return false;
		}

		var majorEmpire = game.Empires[this.majorEmpireIndex] as MajorEmpire;
		var department = empire.GetAgency<DepartmentOfForeignAffairs>();
		this.Context = department.GetMinorRelationSimulationWrapper(majorEmpire);
		if (!base.OnLoadGame(game, empire))
		{
			return false;
		}
		if (this.Targets == null || this.Targets.Length == 0)
		{
			Diagnostics.LogError("Empire #{0} failed to load TemporaryEffectRelation '{1}'", new object[]
			{
				empire.Index,
				this.Definition.Name
			});
			return false;
		}
		return true;
	}
}
