/*
 * Wraps an empire reward as a report instruction keyed by the reward's group GUID. Pack writes the
 * base fields and then the reward, and Unpack must read them back in that same order.
 */
using System.IO;

/// <summary>
/// A reward a group's empire earns from the battle.
/// </summary>
public class EncounterReportInstruction_EmpireReward : EncounterReportInstruction
{
	public EncounterReportInstruction_EmpireReward()
	{
	}

	public EncounterReportInstruction_EmpireReward(double startTime, EncounterEmpireReward reward)
		: base(startTime, reward.GroupEncounterGUID)
	{
		this.Reward = reward;
	}

	public EncounterEmpireReward Reward { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		EncounterEmpireReward.PackReward(writer, this.Reward);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Reward = EncounterEmpireReward.UnpackReward(reader);
	}
}
