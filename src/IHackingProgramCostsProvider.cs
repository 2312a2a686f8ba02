/*
 * Extends IFinalCostsProvider with a float cost alteration obtained from an
 * ICostResolutionContext.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;

public interface IHackingProgramCostsProvider : IFinalCostsProvider
{
	float GetCostAlteration(ICostResolutionContext costResolutionContext);
}
