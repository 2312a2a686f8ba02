/*
 * Holds one provider's area effect: a definition naming the provider property that gives the
 * radius, a Targets list of entities the effects are applied to, a separate ServerTargets list
 * that EffectZoneController keeps by distance, and the ZoneEffects themselves. Serialization
 * stores the provider and both target lists as GUID arrays, and Load must run afterwards to turn
 * those GUIDs back into entities and reload each effect. Adding or removing a target or an effect
 * keeps every effect's own target list in step, so an effect is only applied to targets it
 * accepts. RefreshRadius samples the provider's property and raises EffectZoneDirty, which the
 * controller reads and clears on its next pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
public class EffectZone : ISerializable
{
    /// <summary>
    /// Kept alongside Definition because only the name is serialized; Load uses it to look the
    /// definition up again.
    /// </summary>
    private Cyrotor.StaticString definitionName;
    /// <summary>
    /// Filled from Targets just before writing, or by the serializer when reading; Load resolves it
    /// back into Targets only when Targets is still empty.
    /// </summary>
    private GameEntityGUID[] targetGUIDs;
    /// <summary>
    /// Same round trip as targetGUIDs, but for ServerTargets.
    /// </summary>
    private GameEntityGUID[] serverTargetGUIDs;
    private GameEntityGUID providerGUID;
    /// <summary>
    /// Last radius read from the provider's simulation property; a value of zero or below makes the
    /// controller drop all server targets.
    /// </summary>
    private float cachedRadius;
    public EffectZoneDefinition Definition { get; private set; }
    public List<IEffectZoneTarget> Targets { get; private set; }
    public Cyrotor.StaticString RadiusPropertyName
    {
        get
        {
            return Definition.RadiusPropertyName;
        }
    }
    /// <summary>
    /// Set when the radius changes or the provider is newly registered, and reset by the controller
    /// at the end of each ServerUpdate.
    /// </summary>
    public bool EffectZoneDirty { get; set; }
    public float EffectZoneRadius
    {
        get
        {
            return this.cachedRadius;
        }
    }
    /// <summary>
    /// Membership the controller derives from distance; kept apart from Targets, which is what the
    /// effects are actually applied to.
    /// </summary>
    public List<IEffectZoneTarget> ServerTargets { get; private set; }
    public List<ZoneEffect> Effects { get; private set; }
    public IEffectZoneProvider Provider { get; private set; }
    /// <summary>
    /// Parameterless form used for deserialization: Definition and Provider stay null until Load
    /// restores them.
    /// </summary>
    public EffectZone()
    {
        this.Targets = new List<IEffectZoneTarget>();
        this.ServerTargets = new List<IEffectZoneTarget>();
        this.Effects = new List<ZoneEffect>();
    }
    public EffectZone(IEffectZoneProvider provider, EffectZoneDefinition definition) : this()
    {
        Game.AssertNotNull(provider);
        Game.AssertNotNull(definition);
        this.Definition = definition;
        this.definitionName = definition.Name;
        this.Provider = provider;
        this.providerGUID = provider.GUID;
    }
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.definitionName = serializer.SerializeAttribute<Cyrotor.StaticString>("DefinitionName", this.definitionName);
        this.cachedRadius = serializer.SerializeAttribute<float>("cachedRadius", this.cachedRadius);
    }
    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // On write, live references cannot be stored, so both target lists are flattened to their
        // GUIDs first; on read, the same calls below fill the arrays from the stream instead.
        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            this.targetGUIDs = new GameEntityGUID[this.Targets.Count];
            for (int i = 0; i < this.Targets.Count; i++)
            {
                this.targetGUIDs[i] = this.Targets[i].GUID;
            }
            this.serverTargetGUIDs = new GameEntityGUID[this.ServerTargets.Count];
            for (int i = 0; i < this.ServerTargets.Count; i++)
            {
                this.serverTargetGUIDs[i] = this.ServerTargets[i].GUID;
            }
        }
        this.targetGUIDs = serializer.SerializeElement<GameEntityGUID>("TargetGUIDs", this.targetGUIDs);
        this.serverTargetGUIDs = serializer.SerializeElement<GameEntityGUID>("ServerTargetGUIDs", this.serverTargetGUIDs);
        this.providerGUID = serializer.SerializeElement<GameEntityGUID>("ProviderGUID", this.providerGUID);
        // Each ZoneEffect serializes its own definition name and targets; they are not usable
        // until Load calls ZoneEffect.Load.
        this.Effects = serializer.SerializeElement<ZoneEffect>("Effects", this.Effects);
    }
    public event EventHandler<CollectionChangeEventArgs> EffectsCollectionChanged;
    public void Load()
    {
        // Definition is already set when the zone was built with the two-argument constructor, so
        // the database is only consulted after deserialization. An unknown name is logged and
        // Definition stays null, which later disables the radius reads.
        if (this.Definition == null)
        {
            IDatabase<EffectZoneDefinition> database = Databases.GetDatabase<EffectZoneDefinition>(false);
            Game.AssertNotNull(database);
            EffectZoneDefinition effectZoneDefinition;
            if (database.TryGetValue(this.definitionName, out effectZoneDefinition))
            {
                this.Definition = effectZoneDefinition;
            }
            else
            {
                Game.LogError("EffectZoneDefinition {0} is not in the database", new object[]
                {
                    this.definitionName
                });
            }
        }
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);
        IGameEntity gameEntity;
        // A provider that cannot be found is only logged, so Provider ends up null and the radius
        // read below is skipped.
        if (!service.TryGetValue(this.providerGUID, out gameEntity))
        {
            Game.LogError("Could not find Entity#{0} in the repository", new object[]
            {
                this.providerGUID
            });
        }
        // The as-cast yields null both when the lookup failed and when the entity is of another
        // type, and that null is what Provider receives.
        IEffectZoneProvider effectZoneProvider = gameEntity as IEffectZoneProvider;
        if (effectZoneProvider == null)
        {
            Game.LogError("Entity#{0} is not a IEffectZoneProvider", new object[]
            {
                this.providerGUID
            });
        }
        this.Provider = effectZoneProvider;
        // Resolution only runs when Targets is empty, so calling Load on a zone that already has
        // live targets does not add them twice. Unknown GUIDs and entities that are not targets
        // are logged and skipped, so Targets can end up shorter than the saved array.
        if (this.Targets.Count == 0 && this.targetGUIDs != null && this.targetGUIDs.Length > 0)
        {
            for (int i = 0; i < this.targetGUIDs.Length; i++)
            {
                if (!service.TryGetValue(this.targetGUIDs[i], out gameEntity))
                {
                    Game.LogError("Could not find Entity#{0} in the repository", new object[]
                    {
                        this.targetGUIDs[i]
                    });
                }
                else
                {
                    IEffectZoneTarget effectZoneTarget = gameEntity as IEffectZoneTarget;
                    if (effectZoneTarget == null)
                    {
                        Game.LogError("Entity#{0} is not a IEffectZoneTarget", new object[]
                        {
                            this.targetGUIDs[i]
                        });
                    }
                    else
                    {
                        this.Targets.Add(effectZoneTarget);
                    }
                }
            }
        }
        // The radius is read again from the provider's current simulation state, which replaces
        // any saved cachedRadius when the definition and provider are available.
        if (this.Definition != null && this.Provider != null && this.Provider.SimulationObject != null)
        {
            this.cachedRadius = this.Provider.SimulationObject.GetPropertyValue(this.RadiusPropertyName);
        }
        // Same resolution for ServerTargets; the two lists are restored independently, so a target
        // can come back in one and not the other.
        if (this.ServerTargets.Count == 0 && this.serverTargetGUIDs != null && this.serverTargetGUIDs.Length > 0)
        {
            for (int i = 0; i < this.serverTargetGUIDs.Length; i++)
            {
                if (!service.TryGetValue(this.serverTargetGUIDs[i], out gameEntity))
                {
                    Game.LogError("Could not find Entity#{0} in the repository", new object[]
                    {
                        this.serverTargetGUIDs[i]
                    });
                }
                else
                {
                    IEffectZoneTarget serverTarget = gameEntity as IEffectZoneTarget;
                    if (serverTarget == null)
                    {
                        Game.LogError("Entity#{0} is not a IEffectZoneTarget", new object[]
                        {
                            this.serverTargetGUIDs[i]
                        });
                    }
                    else
                    {
                        this.ServerTargets.Add(serverTarget);
                    }
                }
            }
        }
        // Walks backwards so RemoveAt does not shift an unvisited effect into the current index;
        // an effect whose definition name is no longer in the database is dropped.
        for (int i = this.Effects.Count - 1; i >= 0; i--)
        {
            if (!this.Effects[i].Load())
            {
                this.Effects.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// The new effect is applied at once to every current target it accepts, before it is stored
    /// and announced, so listeners receive an effect that is already active.
    /// </summary>
    public void AddEffect(ZoneEffectDefinition definition)
    {
        ZoneEffect zoneEffect = new ZoneEffect(definition);
        for (int i = 0; i < this.Targets.Count; i++)
        {
            IEffectZoneTarget effectZoneTarget = this.Targets[i];
            if (zoneEffect.IsValidTarget(this.Provider, effectZoneTarget))
            {
                zoneEffect.AddTarget(effectZoneTarget);
            }
        }
        this.Effects.Add(zoneEffect);
        if (this.EffectsCollectionChanged != null)
        {
            this.EffectsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, zoneEffect));
        }
    }
    /// <summary>
    /// Matches by definition name and removes only the first match, unapplying it from all its
    /// targets. The Remove event carries the definition rather than the effect, and it is raised
    /// even when no effect matched.
    /// </summary>
    public void RemoveEffect(ZoneEffectDefinition definition)
    {
        for (int i = 0; i < this.Effects.Count; i++)
        {
            ZoneEffect zoneEffect = this.Effects[i];
            if (zoneEffect.Definition.Name == definition.Name)
            {
                this.Effects.RemoveAt(i);
                zoneEffect.ClearTargets();
                break;
            }
        }
        if (this.EffectsCollectionChanged != null)
        {
            this.EffectsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, definition));
        }
    }
    /// <summary>
    /// A target already present is ignored, which keeps effects from being applied twice to the
    /// same entity. Each effect takes the target only if IsValidTarget accepts it.
    /// </summary>
    public void AddTarget(IEffectZoneTarget target)
    {
        if (!this.Targets.Contains(target))
        {
            for (int i = 0; i < this.Effects.Count; i++)
            {
                ZoneEffect zoneEffect = this.Effects[i];
                if (zoneEffect.IsValidTarget(this.Provider, target))
                {
                    zoneEffect.AddTarget(target);
                }
            }
            this.Targets.Add(target);
        }
    }
    /// <summary>
    /// ZoneEffect.RemoveTarget does nothing for a target the effect never took, so calling it on
    /// every effect is enough.
    /// </summary>
    public void RemoveTarget(IEffectZoneTarget target)
    {
        if (this.Targets.Contains(target))
        {
            for (int i = 0; i < this.Effects.Count; i++)
            {
                ZoneEffect zoneEffect = this.Effects[i];
                zoneEffect.RemoveTarget(target);
            }
            this.Targets.Remove(target);
        }
    }
    /// <summary>
    /// Unapplies every effect from all its targets before forgetting them; ServerTargets is left
    /// untouched.
    /// </summary>
    public void ClearTargets()
    {
        for (int i = 0; i < this.Effects.Count; i++)
        {
            ZoneEffect zoneEffect = this.Effects[i];
            zoneEffect.ClearTargets();
        }
        this.Targets.Clear();
    }
    /// <summary>
    /// Reconciles one target whose empire or type may have changed: for each effect, held but now
    /// invalid means unapply, not held but now valid means apply, and the other two cases leave it
    /// as is. The target need not be in Targets for effects to be applied to it here.
    /// </summary>
    public void RefreshTarget(IEffectZoneTarget target)
    {
        for (int i = 0; i < this.Effects.Count; i++)
        {
            ZoneEffect zoneEffect = this.Effects[i];
            bool containsTarget = zoneEffect.ContainsTarget(target);
            bool isValidTarget = zoneEffect.IsValidTarget(this.Provider, target);
            if (containsTarget && !isValidTarget)
            {
                zoneEffect.RemoveTarget(target);
            }
            else
            {
                if (!containsTarget && isValidTarget)
                {
                    zoneEffect.AddTarget(target);
                }
            }
        }
    }
    /// <summary>
    /// Does nothing when the definition or provider could not be resolved. Dirty is raised only on
    /// an actual change: cached 10 and new 10 leaves it false, while new 12 stores 12 and sets it.
    /// </summary>
    public void RefreshRadius()
    {
        if (this.Definition != null && this.Provider != null && this.Provider.SimulationObject != null)
        {
            float propertyValue = this.Provider.SimulationObject.GetPropertyValue(this.RadiusPropertyName);
            if (propertyValue != this.cachedRadius)
            {
                this.cachedRadius = propertyValue;
                this.EffectZoneDirty = true;
            }
        }
    }
}
