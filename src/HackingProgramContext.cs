/*
 * Abstract extra data attached to a hacking program. Subclasses write and read it as raw binary,
 * and the attribute and element hooks do nothing by default.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.IO;

public abstract class HackingProgramContext : ISerializable
{
    public abstract void Serialize(BinaryWriter writer);
    public abstract void Deserialize(BinaryReader reader);

    public HackingProgramContext()
    {
    }

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
}
