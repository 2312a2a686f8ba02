/*
 * Records a citadel salvo under the salvo's own GUID and keeps the firing module's GUID and the
 * action id. The parameterless constructor lets UnpackInstruction create the object before Unpack
 * fills it.
 */
using System.IO;

/// <summary>
/// A salvo a citadel weapon fired, known from then on by its own GUID.
/// </summary>
public class EncounterReportInstruction_CreateCitadelSalvo : EncounterReportInstruction
{
	public EncounterReportInstruction_CreateCitadelSalvo()
	{
	}

	public EncounterReportInstruction_CreateCitadelSalvo(double startTime, BattleSimulationCitadelSalvo salvo, uint actionId)
		: base(startTime, salvo.EncounterEntityGUID)
	{
		this.LauncherEncounterGUID = salvo.CitadelModuleEncounterGUID;
		this.ActionId = actionId;
	}

	public uint ActionId { get; private set; }

	public GameEntityGUID LauncherEncounterGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		// These fields come after the base fields, in the same order Unpack reads them.
		base.Pack(writer);
		writer.Write((ulong)this.LauncherEncounterGUID);
		writer.Write(this.ActionId);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.LauncherEncounterGUID = reader.ReadUInt64();
		this.ActionId = reader.ReadUInt32();
	}
}
