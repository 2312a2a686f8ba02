/*
 * Order that starts a hacking program of a named definition from an initiator against a target. It
 * carries an optional polymorphic context object, and the program's GUID is a GameServer-tagged
 * field. Pack writes a presence flag for the context and, when a context exists, its runtime type
 * name followed by the context's own data. Unpack uses that name to rebuild an instance of the
 * same concrete type before letting it read its data. The float-based constructor converts numeric
 * values to GUIDs and never supplies a context.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;
using System.Runtime.Serialization;

public class OrderStartHackingProgram : Cyrotor.Unity.Game.Orders.Order
{
    #region Constructors and destructor
    public OrderStartHackingProgram(GameEntityGUID initiatorGUID, StaticString definitionName, GameEntityGUID targetGUID, HackingProgramContext context)
    {
        this.InitiatorGUID = initiatorGUID;
        this.TargetGUID = targetGUID;
        this.DefinitionName = definitionName;
        // Context may be null; Pack then writes only a false flag for it.
        this.Context = context;
    }
    /// <summary>
    /// Float values are cast to ulong, dropping any fraction, and Context is left null.
    /// </summary>
    public OrderStartHackingProgram(float initiatorGUID, string definitionName, float targetGUID)
    {
        this.InitiatorGUID = new GameEntityGUID((ulong)initiatorGUID);
        this.TargetGUID = new GameEntityGUID((ulong)targetGUID);
        this.DefinitionName = (StaticString)definitionName;
        this.Context = null;
    }
    #endregion

    public static StaticString AuthenticationPath = "GameClient/OrderStartHackingProgram";

    public override StaticString Path
    {
        get { return OrderStartHackingProgram.AuthenticationPath; }
    }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public GameEntityGUID InitiatorGUID { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public GameEntityGUID TargetGUID { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public StaticString DefinitionName { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public HackingProgramContext Context { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID HackingProgramGUID { get; set; }

    #region Serialization
    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.InitiatorGUID);
        writer.Write((ulong)this.TargetGUID);
        writer.Write(this.DefinitionName);
        writer.Write(this.Context != null);
        if (this.Context != null)
        {
            // Unpack passes this full type name to Type.GetType. With no assembly name attached,
            // that lookup covers only the calling assembly and mscorlib.
            writer.Write(this.Context.GetType().FullName);
            this.Context.Serialize(writer);
        }
        writer.Write((ulong)this.HackingProgramGUID);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.InitiatorGUID = (GameEntityGUID)reader.ReadUInt64();
        this.TargetGUID = (GameEntityGUID)reader.ReadUInt64();
        this.DefinitionName = (StaticString)reader.ReadString();
        bool hasContext = reader.ReadBoolean();
        if (hasContext)
        {
            string typeName = reader.ReadString();
            Type typeToRestore = Type.GetType(typeName);
            Game.AssertNotNull(typeToRestore);
            // Rejects names that do not resolve, abstract types, and types that are not
            // HackingProgramContext, by throwing SerializationException instead of creating an
            // unrelated object.
            if (typeToRestore == null || typeToRestore.IsAbstract || !typeof(HackingProgramContext).IsAssignableFrom(typeToRestore))
            {
                throw new SerializationException("Unexpected hacking program context type: " + typeName);
            }
            // GetUninitializedObject runs no constructor and leaves all fields at their default
            // values, so the context's Deserialize must set every piece of state it needs.
            this.Context = FormatterServices.GetUninitializedObject(typeToRestore) as HackingProgramContext;
            Game.AssertNotNull(this.Context);
            this.Context.Deserialize(reader);
        }
        // Read after the context to match Pack's order. If a context's Deserialize reads more or
        // fewer bytes than its Serialize wrote, this value is read from the wrong position.
        this.HackingProgramGUID = (GameEntityGUID)reader.ReadUInt64();
    }
    #endregion

    #region Debug
    public override string ToString()
    {
        return String.Format("{0}; DefinitionName:{1}, InitiatorGUID:{2}, TargetGUID:{3}, HackingProgramGUID:{4}",
            base.ToString(), this.DefinitionName, this.InitiatorGUID, this.TargetGUID, this.HackingProgramGUID);
    }
    #endregion
}
