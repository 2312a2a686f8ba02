/*
 * Starts a two-empire game through the shared start harness, then checks each galaxy node's
 * visibility layer and exploration state for the first empire against its first fleet's vision
 * range, and checks that the second empire's first fleet, out of that range, stays unknown.
 */
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

[Collection("Start")]
public class VisibilityTests
{
	[Fact]
	public void AnEmpireSeesWhatItsMothershipReachesAndNotTheEnemyFleetBeyond()
	{
		int exitCode;
		StartTests.Run(out exitCode, "-empires", "2", "-turns", "2", "-frames", "5000");
		Game game = Services.GetService<IGameService>().Game as Game;
		Empire us = game.Empires[0];
		Empire them = game.Empires[1];
		Fleet ours = us.GetAgency<DepartmentOfDefense>().Fleets[0];
		Fleet theirs = them.GetAgency<DepartmentOfDefense>().Fleets[0];

		foreach (GameNode node in game.Galaxy.GameNodes)
		{
			// A node counts as in reach when its edge, not its centre, falls inside vision range:
			// distance 10, radius 3 and range 8 give 7 < 8, so it is in reach.
			bool inReach = GalaxyPosition.Distance(ours.GalaxyPosition, node.GalaxyPosition) - node.VisibilityRadius < ours.VisionRange;
			// The node its mothership orbits is exposed to it.
			Assert.Equal(node.NodePosition == ours.NodePosition ? EntityVisibility.Layer.Exposed : inReach ? EntityVisibility.Layer.Visible : EntityVisibility.Layer.Unknown, node.Visibility.GetLayer(us));
			Assert.Equal(inReach, node.Exploration.GetState(us) >= EntityExploration.State.Revealed);
		}
		// Guards the next assertion, so that Unknown is tested on a fleet truly beyond range.
		Assert.True(GalaxyPosition.Distance(ours.GalaxyPosition, theirs.GalaxyPosition) > ours.VisionRange);
		Assert.Equal(EntityVisibility.Layer.Unknown, theirs.Visibility.GetLayer(us));
	}
}
