/*
 * Loads one technology stage from inline XML. It checks CheckUnlocks against a SimulationObject
 * whose base properties hold the per-quadrant counts, changing one count at a time.
 */
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Xunit;

public class ResearchTests
{
	/// <summary>
	/// The stage needs QuadAStageCount to reach 3 and QuadBStageCount to reach 1. The extra count
	/// of 2 tied to ResearchTestsContent raises A's maximum to 3 + 2 = 5 but is not required to
	/// unlock.
	/// </summary>
	private const string Stages = "<Datatable>"
		+ "<TechnologyStageDefinition Name=\"ResearchTestsStage\" StageNumber=\"2\">"
		+ "<UnlockCount CountPropertyName=\"QuadAStageCount\" UnlockCount=\"3\">"
		+ "<AdditionalTechnologyUnlockCount Count=\"2\">ResearchTestsContent</AdditionalTechnologyUnlockCount>"
		+ "</UnlockCount>"
		+ "<UnlockCount CountPropertyName=\"QuadBStageCount\" UnlockCount=\"1\"/>"
		+ "</TechnologyStageDefinition>"
		+ "</Datatable>";

	[Fact]
	public void AStageUnlocksOnceEveryQuadrantCountIsReachedWithoutCountsOfContentNotOwned()
	{
		Database<TechnologyStageDefinition> database = new Database<TechnologyStageDefinition>();
		database.LoadXml(new StringReader(ResearchTests.Stages));
		TechnologyStageDefinition stage = database.GetValue("ResearchTestsStage");
		SimulationObject research = new SimulationObject("ResearchTestsResearch");
		research.SetPropertyBaseValue("QuadAStageCount", 2f);
		research.SetPropertyBaseValue("QuadBStageCount", 1f);

		// Here A is 2 of 3, so the check fails. Raising A to 3 passes, and then dropping B to 0
		// fails again: every count must be reached at once.
		Assert.False(stage.CheckUnlocks(research));
		research.SetPropertyBaseValue("QuadAStageCount", 3f);
		Assert.True(stage.CheckUnlocks(research));
		research.SetPropertyBaseValue("QuadBStageCount", 0f);
		Assert.False(stage.CheckUnlocks(research));
		// One quadrant per UnlockCount, in the order the XML gives them.
		Assert.Equal(new string[] { "TechnologyQuadA", "TechnologyQuadB" }, stage.QuadrantNeededToUnlock);
		Assert.Equal(5, stage.UnlockCounts[0].GetMaxUnlockTechnologyCount());
	}
}
