/*
 * Sends rewards of any subclass through one stream. PackReward writes the runtime type's full
 * name, then the reward's own fields. UnpackReward looks that name up in this assembly and throws
 * InvalidDataException for an unknown name or a type that is not a reward; otherwise it creates
 * the instance and lets it read its fields. Subclass Pack and Unpack call the base first, so the
 * group GUID always comes first.
 */
using System;
using System.IO;

/// <summary>
/// Something a battle gives a group's empire once its report is validated: applied on the server,
/// then on every client.
/// </summary>
public abstract class EncounterEmpireReward : IDisposable
{
	protected EncounterEmpireReward()
	{
	}

	protected EncounterEmpireReward(GameEntityGUID groupEncounterGUID)
	{
		this.GroupEncounterGUID = groupEncounterGUID;
	}

	public GameEntityGUID GroupEncounterGUID { get; private set; }

	public static void PackReward(BinaryWriter writer, EncounterEmpireReward reward)
	{
		writer.Write(reward.GetType().FullName);
		reward.Pack(writer);
	}

	public static EncounterEmpireReward UnpackReward(BinaryReader reader)
	{
		string typeName = reader.ReadString();
		Type type = typeof(EncounterEmpireReward).Assembly.GetType(typeName);
		if (type == null || !typeof(EncounterEmpireReward).IsAssignableFrom(type))
		{
			throw new InvalidDataException(string.Format("Unknown encounter reward type '{0}'.", typeName));
		}

		// Passing true lets Activator use a nonpublic parameterless constructor, such as the
		// protected one subclasses declare.
		EncounterEmpireReward reward = (EncounterEmpireReward)Activator.CreateInstance(type, true);
		reward.Unpack(reader);
		return reward;
	}

	public abstract void ClientApplyReward(Empire empire, Encounter encounter);

	public abstract void ServerApplyReward(Empire empire, Encounter encounter);

	public virtual void Dispose()
	{
	}

	public virtual void Pack(BinaryWriter writer)
	{
		writer.Write((ulong)this.GroupEncounterGUID);
	}

	public virtual void Unpack(BinaryReader reader)
	{
		this.GroupEncounterGUID = reader.ReadUInt64();
	}
}
