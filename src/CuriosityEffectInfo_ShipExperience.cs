using System.Globalization;

/// <summary>
/// Experience given to the ships of the fleet that searched the curiosity.
/// </summary>
public class CuriosityEffectInfo_ShipExperience : CuriosityEffectInfo
{
	public CuriosityEffectInfo_ShipExperience(float experience)
	{
		this.Experience = experience;
	}

	public float Experience { get; private set; }

	public override string GetEffectRewardInfo()
	{
		return "+" + this.Experience.ToString("0", CultureInfo.InvariantCulture);
	}
}
