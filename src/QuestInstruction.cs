using System.IO;

/// <summary>
/// A change the server sends along with a quest order, run on the clients for the quests of the
/// empires it lists. Subclasses pack their own data after the empire indexes.
/// </summary>
public abstract class QuestInstruction
{
	protected QuestInstruction()
	{
		this.EmpireIndexes = new int[0];
	}

	public int[] EmpireIndexes { get; set; }

	public abstract void Execute(Quest quest);

	public virtual void Pack(BinaryWriter writer)
	{
		int[] empireIndexes = this.EmpireIndexes ?? new int[0];
		writer.Write(empireIndexes.Length);
		for (int index = 0; index < empireIndexes.Length; index++)
		{
			writer.Write(empireIndexes[index]);
		}
	}

	public virtual void Unpack(BinaryReader reader)
	{
		this.EmpireIndexes = new int[reader.ReadInt32()];
		for (int index = 0; index < this.EmpireIndexes.Length; index++)
		{
			this.EmpireIndexes[index] = reader.ReadInt32();
		}
	}
}
