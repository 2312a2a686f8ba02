/*
 * Batches any number of float property assignments into a single order, each aimed at one entity
 * GUID and property name. Callers build it with the parameterless constructor and Add. Pack writes
 * the base fields, an int count and each PropertyInfo through its own Pack. Unpack reads the
 * count, checks it against the remaining bytes and rebuilds the list in the original order.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.Text;

public class OrderSetSimulationProperty : Cyrotor.Unity.Game.Orders.Order
{
    /// <summary>
    /// Describes one assignment; its Pack and Unpack fix the per-entry layout as a ulong GUID, a
    /// length-prefixed name string and a float value.
    /// </summary>
    public struct PropertyInfo
    {
        public GameEntityGUID EntityGUID;

        public StaticString PropertyName;

        public float Value;

        public PropertyInfo(GameEntityGUID entityGUID, StaticString propertyName, float value)
        {
            this.EntityGUID = entityGUID;
            this.PropertyName = propertyName;
            this.Value = value;
        }

        public void Pack(BinaryWriter writer)
        {
            writer.Write((ulong)this.EntityGUID);
            writer.Write((string)this.PropertyName);
            writer.Write(this.Value);
        }

        public static PropertyInfo Unpack(BinaryReader reader)
        {
            // Reading into locals first keeps the read order explicit and identical to Pack: GUID,
            // then name, then value.
            ulong entityGUID = reader.ReadUInt64();
            StaticString propertyName = (StaticString)reader.ReadString();
            float value = reader.ReadSingle();
            return new PropertyInfo(entityGUID, propertyName, value);
        }
    }

    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderSetSimulationProperty");

    [Flow(Control.ClientRequested)]
    public List<PropertyInfo> PropertyInfos { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderSetSimulationProperty.AuthenticationPath;
        }
    }

    public OrderSetSimulationProperty()
    {
        this.PropertyInfos = new List<PropertyInfo>();
    }

    public void Add(GameEntityGUID entityGUID, StaticString propertyName, float value)
    {
        this.PropertyInfos.Add(new PropertyInfo(entityGUID, propertyName, value));
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.PropertyInfos.Count);
        for (int i = 0; i < this.PropertyInfos.Count; i++)
        {
            this.PropertyInfos[i].Pack(writer);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        int count = reader.ReadInt32();
        // Each entry takes at least 13 bytes: 8 for the GUID, 1 for the shortest string length
        // prefix and 4 for the float. With 40 bytes left, any count above 3 fails before the list
        // is allocated.
        EnsureAvailable(reader, count, sizeof(ulong) + sizeof(byte) + sizeof(float));
        this.PropertyInfos = new List<PropertyInfo>(count);
        for (int i = 0; i < count; i++)
        {
            this.PropertyInfos.Add(PropertyInfo.Unpack(reader));
        }
    }

    /// <summary>
    /// Throws for a negative count, or on a seekable stream for a count larger than the remaining
    /// bytes divided by the minimum entry size.
    /// </summary>
    private static void EnsureAvailable(BinaryReader reader, int count, int elementSize)
    {
        if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / elementSize))
        {
            throw new EndOfStreamException();
        }
    }

    public override string ToString()
    {
        // Entries are joined by commas, with no separator before the first. An empty list yields
        // the base text followed by a colon and a space.
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < this.PropertyInfos.Count; i++)
        {
            if (i > 0)
            {
                stringBuilder.Append(",");
            }
            PropertyInfo infos = this.PropertyInfos[i];
            stringBuilder.AppendFormat("[GUID:{0}, Property:{1}, Value:{2}]", infos.EntityGUID, infos.PropertyName, infos.Value);
        }
        return string.Format("{0}: {1}", base.ToString(), stringBuilder.ToString());
    }
}
