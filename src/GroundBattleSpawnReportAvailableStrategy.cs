/*
 * Describes one strategy offered in a spawn report by its name and a list of failure flags, and
 * packs it as the name string, an Int32 flag count and each flag string.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
public class GroundBattleSpawnReportAvailableStrategy : ISerializable
{
	public StaticString Name;
	public StaticString[] FailureFlags;
	public GroundBattleSpawnReportAvailableStrategy()
	{
	}
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeElement<StaticString>("Name", this.Name);
		this.FailureFlags = serializer.SerializeElement<StaticString>("FailureFlags", this.FailureFlags);
	}
	/// <summary>
	/// A strategy counts as enabled only when it has no failure flags, and any single flag disables
	/// it.
	/// </summary>
	public bool IsEnabled
	{
		get
		{
			return this.FailureFlags == null || this.FailureFlags.Length == 0;
		}
	}
	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.Name);
		// Pack writes a null FailureFlags as an empty array, as IsEnabled treats null as empty.
		// After Unpack the array is always non-null, possibly empty.
		int count = (this.FailureFlags == null) ? 0 : this.FailureFlags.Length;
		writer.Write(count);
		for (int i = 0; i < count; i++)
		{
			writer.Write(this.FailureFlags[i]);
		}
	}
	public void Unpack(BinaryReader reader)
	{
		// Fields are read in the order Pack writes them: the name, the count, then that many flag
		// strings.
		this.Name = reader.ReadString();
		int failureFlagCount = reader.ReadInt32();
		this.FailureFlags = new StaticString[failureFlagCount];
		for (int i = 0; i < failureFlagCount; i++)
		{
			this.FailureFlags[i] = reader.ReadString();
		}
	}
}
