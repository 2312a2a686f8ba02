/*
 * Order that starts a contextual diplomatic exchange between two empires for a named term
 * definition. It carries a context GUID, a mood message override, and dynamic effect contexts
 * keyed by name. One constructor copies a ready-made dictionary of contexts. The other takes plain
 * strings, a numeric GUID and AI-side context records, and rebuilds the dictionary by matching
 * each record against the context terms currently available in the first empire's major diplomatic
 * relation with the second. Pack writes the scalar fields, then a count and name-plus-body pairs,
 * which Unpack reads back into a fresh dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Game.Orders;
using Cyrotor;

public class OrderStartContextualDiplomaticExchange : Cyrotor.Unity.Game.Orders.Order
{
    public OrderStartContextualDiplomaticExchange(int firstEmpireIndex, int secondEmpireIndex, StaticString definitionName, GameEntityGUID contextGUID, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicContexts)
    {
        this.FirstEmpireIndex = firstEmpireIndex;
        this.SecondEmpireIndex = secondEmpireIndex;
        this.DefinitionName = definitionName;
        this.ContextGUID = contextGUID;
        this.MoodMessageOverride = string.Empty;
        // The dictionary is copied, so later additions or removals in the caller's dictionary do
        // not affect this order, though the context objects are the same references. A null
        // argument gives an empty dictionary, never a null one.
        if (dynamicContexts != null)
        {
            this.DynamicContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>(dynamicContexts);
        }
        else
        {
            this.DynamicContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();
        }
    }

    public OrderStartContextualDiplomaticExchange(int firstEmpireIndex, int secondEmpireIndex, string definitionName, UInt64 contextGUID, string moodMessageOverride, Cyrotor.AI.Common.DataStructure.ContextualTermDynamicContext[] contexts)
    {
        this.FirstEmpireIndex = firstEmpireIndex;
        this.SecondEmpireIndex = secondEmpireIndex;
        this.DefinitionName = (StaticString)definitionName;
        this.ContextGUID = (GameEntityGUID)contextGUID;
        this.MoodMessageOverride = moodMessageOverride;
        // Starts empty, so any early return below leaves the order with no dynamic contexts rather
        // than a null dictionary.
        this.DynamicContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();
        var service = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        // Without a game service or a running game there is nothing to match against, so the order
        // keeps only its scalar fields.
        if (service == null || service.Game == null) return;

        var empire = (service.Game as Game).Empires[firstEmpireIndex];
        var foreignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
        // Only a MajorDiplomaticRelation supplies available context terms here; any other relation
        // type, or none, returns with an empty dictionary.
        var contextedRelation = foreignAffairs.GetDiplomaticRelation(secondEmpireIndex) as MajorDiplomaticRelation;
        if (contextedRelation == null) return;

        var termsWithContexts = contextedRelation.GetAvailableContextTerm();
        // Each record is checked against every available term with the requested definition name.
        // Within that term, it is matched against the dynamic contexts that share its effect index
        // and choice name.
        for (int i = 0; i < contexts.Length; i++)
        {
            var context = contexts[i];
            foreach (var termWithContext in termsWithContexts)
            {
                if (termWithContext.Term.Name != (StaticString)definitionName) continue;
                for (int index = 0; index < termWithContext.DynamicTermContext.Count; index++)
                {
                    ContextualDiplomaticTermDynamicEffectContext dynamicTermContext = termWithContext.DynamicTermContext[index];
                    
                    if (dynamicTermContext.EffectIndex != context.Index || dynamicTermContext.Name != (StaticString)context.ChoiceName)
                    {
                        continue;
                    }
                    // A non-empty value name with a zero resource amount is treated as a
                    // technology demand. Only the first term of the context is examined. If that
                    // term is not a technology exchange demand for the named technology, break
                    // leaves this term's context loop without storing anything.
                    if (!String.IsNullOrEmpty(context.TermValueName) && context.ResourceAmount == 0)
                    {
                        DiplomaticTermTechnologyExchangeDemand tech = null;
                        foreach (var term in dynamicTermContext.DiplomaticTerms)
                        {
                            tech = term as DiplomaticTermTechnologyExchangeDemand;
                            break;
                        }
                        if (tech == null || tech.TechnologyDefinition.Name != (StaticString)context.TermValueName)
                        {
                            break;
                        }
                    }
                    // A positive amount is treated as a resource demand. When the first term is
                    // the named resource, its Amount is overwritten on that term object itself; a
                    // record asking 50 sets the term's Amount to 50 before the context is stored.
                    // A negative amount or an empty value name skips both checks, and the context
                    // is stored unchanged.
                    if (!String.IsNullOrEmpty(context.TermValueName) && context.ResourceAmount > 0)
                    {
                        DiplomaticTermResourceExchangeDemand res = null;
                        foreach (var term in dynamicTermContext.DiplomaticTerms)
                        {
                            res = term as DiplomaticTermResourceExchangeDemand;
                            break;
                        }
                        if (res == null || res.ResourceName != (StaticString)context.TermValueName)
                        {
                            break;
                        }
                        res.Amount = context.ResourceAmount;
                    }
                    // Entries are keyed by context name, so a later match with the same name
                    // replaces the earlier one.
                    this.DynamicContexts[dynamicTermContext.Name] = dynamicTermContext;
                }
            }
        }
    }

    public static StaticString AuthenticationPath = "GameClient/OrderStartContextualDiplomaticExchange";

    public override StaticString Path
    {
        get { return OrderStartContextualDiplomaticExchange.AuthenticationPath; }
    }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Any)]
    public int FirstEmpireIndex { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Any)]
    public int SecondEmpireIndex { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Any)]
    public StaticString DefinitionName { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Any)]
    public GameEntityGUID ContextGUID { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Any)]
    public Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> DynamicContexts { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID GUID { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Any)]
    public string MoodMessageOverride { get; set; }

    #region Serialization
    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.FirstEmpireIndex);
        writer.Write(this.SecondEmpireIndex);
        writer.Write(this.DefinitionName);
        writer.Write((ulong)this.ContextGUID);
        // GUID comes before MoodMessageOverride here and in Unpack; the two methods must keep this
        // same order.
        writer.Write((ulong)this.GUID);
        writer.Write(this.MoodMessageOverride);
        // A null dictionary is written as count zero, which Unpack turns into an empty dictionary.
        if (this.DynamicContexts == null)
        {
            writer.Write((Int32)0);
        }
        else
        {
            writer.Write(this.DynamicContexts.Count);
            foreach (var item in this.DynamicContexts)
            {
                writer.Write(item.Key);
                item.Value.Pack(writer);
            }
        }
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.FirstEmpireIndex = reader.ReadInt32();
        this.SecondEmpireIndex = reader.ReadInt32();
        this.DefinitionName = (StaticString)reader.ReadString();
        this.ContextGUID = (GameEntityGUID)reader.ReadUInt64();
        this.GUID = (GameEntityGUID)reader.ReadUInt64();
        this.MoodMessageOverride = reader.ReadString();
        this.DynamicContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();
        Int32 count = reader.ReadInt32();
        for (Int32 i = 0; i < count; i++)
        {
            StaticString dynamicContextName = (StaticString)reader.ReadString();
            // Each context is created empty and then fills itself from the stream through its own
            // Unpack, mirroring item.Value.Pack in Pack.
            this.DynamicContexts[dynamicContextName] = new ContextualDiplomaticTermDynamicEffectContext();
            this.DynamicContexts[dynamicContextName].Unpack(reader);
        }
    }
    #endregion

    #region Debug
    public override string ToString()
    {
        // Prints only the count of dynamic contexts, not their contents.
        return String.Format("{0}; FirstEmpireIndex:{1}, SecondEmpireIndex:{2}, DefinitionName:{3}, GUID:{4}, MoodMessageOverride:{5}, DynamicContexts:{6}",
            base.ToString(), this.FirstEmpireIndex, this.SecondEmpireIndex, this.DefinitionName, this.GUID, this.MoodMessageOverride, this.DynamicContexts.Count);
    }
    #endregion
}
