/*
 * Checks, with plain node numbers, how HackingOperation.CombinePaths joins an operation's current
 * path to a rerouted one.
 */
using Xunit;

public class HackingTests
{
	[Fact]
	public void AReroutedHackingPathJoinsTheNewRouteAtTheFirstSharedNode()
	{
		Assert.Equal(HackingTests.Path(1, 2, 3, 5, 6), HackingOperation.CombinePaths(HackingTests.Path(1, 2, 3, 4), HackingTests.Path(3, 5, 6)));
		// When the paths share no node, the whole old path is kept and the new route follows it
		// without its own first node.
		Assert.Equal(HackingTests.Path(1, 2, 8, 9), HackingOperation.CombinePaths(HackingTests.Path(1, 2), HackingTests.Path(7, 8, 9)));
	}

	private static NodePosition[] Path(params int[] nodeIndexes)
	{
		return System.Array.ConvertAll(nodeIndexes, nodeIndex => new NodePosition(nodeIndex));
	}
}
