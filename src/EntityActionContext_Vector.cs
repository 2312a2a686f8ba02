/*
 * Action context holding a single Vector3, serialized as three floats in x, y, z order;
 * Deserialize must read them back in that same order.
 */
#region Using Directives

using System.IO;
using System.Xml.Serialization;

using UnityEngine;

#endregion

public class EntityActionContext_Vector : EntityActionContext
{
    #region Constructors

    public EntityActionContext_Vector()
    {
    }

    public EntityActionContext_Vector(Vector3 vector)
    {
        this.Vector = vector;
    }

    #endregion

    #region Properties

    public Vector3 Vector { get; private set; }

    #endregion

    #region |    BinaryReader and BinaryWriter    |

    /// <summary>
    /// Writes twelve bytes, four per float component.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.Vector.x);
        writer.Write(this.Vector.y);
        writer.Write(this.Vector.z);
    }

    public override void Deserialize(BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();

        this.Vector = new Vector3(x, y, z);
    }

    #endregion
}
