/*
 * Carries an empire index and the AI execution mode chosen for it; Pack writes both after the base
 * fields as two Int32 values, and Unpack reads them back in that same order.
 */
using Cyrotor.Unity.Messaging;
using Cyrotor.AI.Common;

public class GameServerAIExecutionModeMessage : GameServerMessage
{
	public GameServerAIExecutionModeMessage() : base(GameServerMessageID.AIExecutionMode)
	{
	}

	public GameServerAIExecutionModeMessage(int empireIndex, AIPlayerExecutionMode aIExecutionMode) : this()
	{
		this.EmpireIndex = empireIndex;
		this.AIExecutionMode = aIExecutionMode;
	}

	public int EmpireIndex { get; private set; }

	public AIPlayerExecutionMode AIExecutionMode { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((int)this.AIExecutionMode);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		// The mode travels as its underlying integer, so sender and receiver must share the same
		// enum numbering.
		this.AIExecutionMode = (AIPlayerExecutionMode)reader.ReadInt32();
	}
}
