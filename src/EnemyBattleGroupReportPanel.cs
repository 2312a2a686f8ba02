/// <summary>
/// Battle report for the enemy group; it tells when a ship of the enemy's main garrisons was
/// camouflaged.
/// </summary>
public class EnemyBattleGroupReportPanel : BattleGroupReportPanel
{
	public AgeTransform CamouflageRevealedLabel;

	public bool IsAnyShipCamouflagedInGarrison()
	{
		if (this.EncounterGroup == null || this.EncounterGroup.Leader == null)
		{
			return false;
		}
		EncounterGarrison[] garrisons = this.EncounterGroup.Leader.Garrisons;
		for (int i = 0; i < garrisons.Length; i++)
		{
			if (garrisons[i].Reinforcement)
			{
				continue;
			}
			foreach (IEncounterShipRequestedData shipData in garrisons[i].ShipsData)
			{
				if (shipData.IsCamouflaged)
				{
					return true;
				}
			}
		}
		return false;
	}
}
