/*
 * One effect a zone applies to the entities in its own target list, with the definition doing the
 * actual apply and unapply. Adding a target applies the effect once and removing it unapplies it,
 * with duplicates and unknown targets ignored, so each entity is affected at most once. Like
 * EffectZone, it saves a definition name and target GUIDs and needs Load to turn them back into
 * objects.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
public class ZoneEffect : ISerializable
{
    private Cyrotor.StaticString definitionName;
    private GameEntityGUID[] targetGUIDs;
    public ZoneEffectDefinition Definition { get; private set; }
    /// <summary>
    /// Private: changes only come through AddTarget, RemoveTarget and ClearTargets, which pair each
    /// add with an apply and each removal with an unapply.
    /// </summary>
    private List<IEffectZoneTarget> Targets { get; set; }
    public ZoneEffect()
    {
        this.Targets = new List<IEffectZoneTarget>();
    }
    public ZoneEffect(ZoneEffectDefinition definition) : this()
    {
        this.Definition = definition;
        this.definitionName = definition.Name;
    }
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.definitionName = serializer.SerializeAttribute<Cyrotor.StaticString>("DefinitionName", this.definitionName);
    }
    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            this.targetGUIDs = new GameEntityGUID[this.Targets.Count];
            for (int i = 0; i < this.Targets.Count; i++)
            {
                this.targetGUIDs[i] = this.Targets[i].GUID;
            }
        }
        this.targetGUIDs = serializer.SerializeElement<GameEntityGUID>("TargetGUIDs", this.targetGUIDs);
    }
    /// <summary>
    /// Returns false only when the definition name is unknown, and EffectZone.Load then drops the
    /// effect; unresolved targets are logged but still count as success. Restored targets are put
    /// in the list without calling ApplyEffect.
    /// </summary>
    public bool Load()
    {
        IDatabase<ZoneEffectDefinition> database = Databases.GetDatabase<ZoneEffectDefinition>(false);
        Game.AssertNotNull(database);
        ZoneEffectDefinition zoneEffectDefinition;
        if (database.TryGetValue(this.definitionName, out zoneEffectDefinition))
        {
            this.Definition = zoneEffectDefinition;
        }
        else
        {
            Game.LogError("ZoneEffectDefinition {0} is not in the database", new object[]
            {
                this.definitionName
            });
            return false;
        }
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);
        if (this.Targets.Count == 0 && this.targetGUIDs != null && this.targetGUIDs.Length > 0)
        {
            for (int i = 0; i < this.targetGUIDs.Length; i++)
            {
                IGameEntity gameEntity;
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
        return true;
    }
    /// <summary>
    /// A target qualifies only when it has the provider's empire and its TargetType appears in the
    /// definition's allowed types; with no allowed types, nothing qualifies.
    /// </summary>
    public bool IsValidTarget(IEffectZoneProvider provider, IEffectZoneTarget target)
    {
        if (provider.Empire != target.Empire)
        {
            return false;
        }
        bool result = false;
        if (this.Definition.AllowedTargetTypes != null)
        {
            for (int i = 0; i < this.Definition.AllowedTargetTypes.Length; i++)
            {
                if (this.Definition.AllowedTargetTypes[i] == target.TargetType)
                {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }
    public void AddTarget(IEffectZoneTarget target)
    {
        if (!this.Targets.Contains(target))
        {
            this.Definition.ApplyEffect(target);
            this.Targets.Add(target);
        }
    }
    public void RemoveTarget(IEffectZoneTarget target)
    {
        if (this.Targets.Contains(target))
        {
            this.Definition.UnapplyEffect(target);
            this.Targets.Remove(target);
        }
    }
    /// <summary>
    /// Unapplies from each target before clearing, leaving Definition and the effect itself in
    /// place.
    /// </summary>
    public void ClearTargets()
    {
        for (int i = 0; i < this.Targets.Count; i++)
        {
            IEffectZoneTarget effectZoneTarget = this.Targets[i];
            this.Definition.UnapplyEffect(effectZoneTarget);
        }
        this.Targets.Clear();
    }
    public bool ContainsTarget(IEffectZoneTarget target)
    {
        return this.Targets.Contains(target);
    }
}
