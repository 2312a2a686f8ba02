/// <summary>
/// Tooltip feature of the turns left before the costs of a constructible are met.
/// </summary>
public class PanelFeatureRemainingTurnsCostProvider : GuiPanelFeature
{
	/// <summary>
	/// The worst number of turns among the costs, as the treasury computes it for the context's empire (-1 when unknown).
	/// </summary>
	public static int ComputeTurns(object context, ICostProvider costProvider, ICostResolutionContext costResolutionContext, Cyrotor.Unity.Framework.IPrerequisiteProvider prerequisiteProvider, IMetaPrerequisiteProvider metaPrerequisiteProvider)
	{
		if (costProvider == null || costResolutionContext == null || costResolutionContext.Empire == null)
		{
			return -1;
		}
		int worstNumberOfTurn;
		float worstStock;
		float worstCost;
		bool checkPrerequisites;
		DepartmentOfTheTreasury.GetRemainingTurns(costResolutionContext.Empire, costResolutionContext, prerequisiteProvider, metaPrerequisiteProvider, costProvider, null, out worstNumberOfTurn, out worstStock, out worstCost, out checkPrerequisites);
		return worstNumberOfTurn;
	}
}
