/*
 * Order that asks for remains to be spawned on a planet from a named definition. It carries a
 * value, localization parameters of mixed type, the indices of involved empires, and the remains,
 * curiosity and droppable results. Pack writes each localization parameter as a type tag string
 * followed by its value, and Unpack reads the tag to decide how to read the value back. Only
 * strings, ints and GameEntityGUIDs survive the round trip; any other type is logged and comes
 * back as null. The remaining fields follow in a fixed order shared by both methods.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderSpawnRemains : Cyrotor.Unity.Game.Orders.Order
{
    public static Cyrotor.StaticString AuthenticationPath = "GameServer/OrderSpawnRemains";

    public OrderSpawnRemains(Cyrotor.StaticString remainsDefinitionName, GameEntityGUID planetGUID, int value, object[] localizationParameters, int[] involvedEmpiresIndices)
    {
        this.PlanetGUID = planetGUID;
        this.RemainsDefinitionName = remainsDefinitionName;
        this.Value = value;
        this.LocalizationParameters = localizationParameters;
        this.InvolvedEmpiresIndices = involvedEmpiresIndices;

        // The result fields start empty, so a freshly built order packs Zero GUIDs and an empty
        // droppable name.
        this.RemainsGUID = GameEntityGUID.Zero;
        this.CuriosityGUID = GameEntityGUID.Zero;
        this.DroppableName = StaticString.Empty;
    }

    public override Cyrotor.StaticString Path { get { return OrderSpawnRemains.AuthenticationPath; } }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public StaticString RemainsDefinitionName { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public GameEntityGUID PlanetGUID { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public int Value { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public object[] LocalizationParameters { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameClient)]
    public int[] InvolvedEmpiresIndices { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID RemainsGUID { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID CuriosityGUID { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public StaticString DroppableName { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.RemainsDefinitionName);
        writer.Write((UInt64)this.PlanetGUID);
        writer.Write(this.Value);
        writer.Write(this.LocalizationParameters.Length);
        for (int i = 0; i < this.LocalizationParameters.Length; i++)
        {
            var parameter = this.LocalizationParameters[i];
            Game.Assert(parameter != null, "{0}'s parameter[{1}] is null", this.RemainsDefinitionName, i);
            // The tag strings written here must match the case labels in Unpack exactly, since the
            // reader chooses how to read the value by comparing this text.
            if (parameter is string)
            {
                writer.Write("String");
                writer.Write((string)parameter);
            }
            else if (parameter is int)
            {
                writer.Write("Int");
                writer.Write((int)parameter);
            }
            else if (parameter is GameEntityGUID)
            {
                writer.Write("GUID");
                // The boxed value is unboxed to GameEntityGUID and then written as its 64-bit
                // value.
                writer.Write((ulong)(GameEntityGUID)parameter);
            }
            else
            {
                // Unsupported types are logged and written as the tag "Null" with no value after
                // it. This keeps the stream aligned, and Unpack stores null at this index; for
                // example, a float parameter becomes null after a round trip.
                Game.LogError("Unknown parameter type: {0}", parameter.GetType());
                writer.Write("Null");
            }
        }
        // Involved empire indices are written as a count followed by each Int32, in array order.
        writer.Write(this.InvolvedEmpiresIndices.Length);
        for (int i = 0; i < this.InvolvedEmpiresIndices.Length; i++)
        {
            writer.Write(this.InvolvedEmpiresIndices[i]);
        }
        writer.Write((UInt64)this.RemainsGUID);
        writer.Write((UInt64)this.CuriosityGUID);
        writer.Write(this.DroppableName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.RemainsDefinitionName = (StaticString)reader.ReadString();
        this.PlanetGUID = (GameEntityGUID)reader.ReadUInt64();
        this.Value = reader.ReadInt32();
        this.LocalizationParameters = new object[reader.ReadInt32()];
        for (int i = 0; i < this.LocalizationParameters.Length; i++)
        {
            // The tag decides what follows: a length-prefixed string, four bytes or eight bytes.
            // The default branch reads nothing more, matching the bare "Null" tag.
            switch (reader.ReadString())
            {
                case "String":
                    this.LocalizationParameters[i] = reader.ReadString();
                    break;
                case "Int":
                    this.LocalizationParameters[i] = reader.ReadInt32();
                    break;
                case "GUID":
                    this.LocalizationParameters[i] = (GameEntityGUID)reader.ReadUInt64();
                    break;
                default:
                    this.LocalizationParameters[i] = null;
                    break;
            }
        }
        this.InvolvedEmpiresIndices = new int[reader.ReadInt32()];
        for (int i = 0; i < this.InvolvedEmpiresIndices.Length; i++)
        {
            this.InvolvedEmpiresIndices[i] = reader.ReadInt32();
        }
        this.RemainsGUID = (GameEntityGUID)reader.ReadUInt64();
        this.CuriosityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.DroppableName = (StaticString)reader.ReadString();
    }

    public override string ToString()
    {
        // Shows only the number of localization parameters, not their values, and prints "-" when
        // DroppableName is null.
        return String.Format("{0}; RemainsDefinitionName:{1}, PlanetGUID:{2}, Value:{3}, Parameters:{4}, RemainsGUID:{5}, CuriosityGUID:{6}, DroppableName:{7}", base.ToString(), this.RemainsDefinitionName, this.PlanetGUID, this.Value,  this.LocalizationParameters.Length, this.RemainsGUID, this.CuriosityGUID, this.DroppableName == null ? "-" : (string)this.DroppableName);
    }
}
