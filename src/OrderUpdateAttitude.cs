/*
 * Carries one empire's attitude toward another empire, with optional annotations, as an order
 * under a fixed path. It round-trips these values through a binary stream. Pack and Unpack must
 * keep the same field order: base fields, target index, attitude name, annotation count, then each
 * annotation.
 */
#region Using Directives

using System.IO;

using Cyrotor;

#endregion

public class OrderUpdateAttitude : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfForeignAffairs/OrderUpdateAttitude";

    /// <summary>
    /// Leaves the target, name and annotations unset; Unpack fills them from the stream.
    /// </summary>
    public OrderUpdateAttitude(int empireIndex) : base(empireIndex)
    {
    }

    public OrderUpdateAttitude(int empireIndex, int targetEmpireIndex, string attitudeName, string[] annotations) : base(empireIndex)
    {
        this.TargetEmpireIndex = targetEmpireIndex;
        this.AttitudeName = attitudeName;
        this.Annotations = annotations;
    }

    public override StaticString Path
    {
        get
        {
            return OrderUpdateAttitude.AuthenticationPath;
        }
    }

    public int TargetEmpireIndex { get; private set; }

    public string AttitudeName { get; private set; }
    
    public string[] Annotations { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.TargetEmpireIndex);
        writer.Write(this.AttitudeName);

        // A null annotation array is written as count 0, so after Unpack it comes back as an empty
        // array rather than null.
        writer.Write(this.Annotations != null ? this.Annotations.Length : 0);
        if (this.Annotations != null)
        {
            for (int i = 0; i < this.Annotations.Length; i++)
            {
                writer.Write(this.Annotations[i]);
            }
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        
        this.TargetEmpireIndex = reader.ReadInt32();
        this.AttitudeName = reader.ReadString();

        int length = reader.ReadInt32();
        this.Annotations = new string[length];
        for (int i = 0; i < length; i++)
        {
            this.Annotations[i] = reader.ReadString();
        }
    }

    public override string ToString()
    {
        // Annotations are left out of the text.
        return string.Format("{0}; AttitudeName:{1}, TargetEmpireIndex:{2}", base.ToString(), this.AttitudeName, this.TargetEmpireIndex);
    }
}
