/*
 * Checks that Droplist.Pick draws by weight and falls back to another droplist. The class is in
 * the "Databases" collection because the second test adds a droplist to the shared Droplist
 * database.
 */
using Cyrotor.Unity.Framework;
using Xunit;

[Collection("Databases")]
public class RewardTests
{
	[Fact]
	public void APickDrawsByWeightAndSkipsNonPositiveWeights()
	{
		Droplist droplist = new Droplist();
		droplist.Name = "RewardTestsWeighted";
		// The weights are 1, -3, 3 and 0, so only values 1 and 3 can be drawn. Value 1 should come
		// up about a quarter of the time, around 100 of the 400 seeds.
		droplist.Droppables = new IDroppable[]
		{
			new DroppableInteger { Value = 1, Weight = 1 },
			new DroppableInteger { Value = 2, Weight = -3 },
			new DroppableInteger { Value = 3, Weight = 3 },
			new DroppableInteger { Value = 4, Weight = 0 }
		};
		// The array has five slots so each drawn Value, from 1 to 4, indexes it directly.
		int[] counts = new int[5];
		for (int seed = 0; seed < 400; seed++)
		{
			Droplist fallback;
			DroppableInteger pick = (DroppableInteger)droplist.Pick(null, out fallback, seed);
			counts[pick.Value]++;
			Assert.Null(fallback);
		}

		Assert.Equal(0, counts[2] + counts[4]);
		Assert.InRange(counts[1], 60, 140);
		Assert.Equal(400, counts[1] + counts[3]);
	}

	[Fact]
	public void ADroplistHandsOverToItsFallbackOnlyWhenItHasNothingToDraw()
	{
		Droplist backup = new Droplist();
		backup.Name = "RewardTestsBackup";
		backup.Droppables = new IDroppable[] { new DroppableInteger { Value = 7 } };
		Databases.GetOrCreateDatabase<Droplist>().Add(backup);
		Droplist main = new Droplist();
		main.Name = "RewardTestsMain";
		main.XmlSerializableFallback = "RewardTestsBackup";
		// The only entry has weight 0, so nothing can be drawn. The pick then comes from the
		// droplist named by XmlSerializableFallback, looked up in the database, which gives 7.
		main.Droppables = new IDroppable[] { new DroppableInteger { Value = 1, Weight = 0 } };

		Droplist fallback;
		IDroppable pick = main.Pick(null, out fallback, 5);

		Assert.Equal(7, ((DroppableInteger)pick).Value);

		// Once the entry's weight is positive, GetReward draws from the main droplist itself.
		main.Droppables = new IDroppable[] { new DroppableInteger { Value = 1, Weight = 1 } };
		Assert.Equal(1, ((DroppableInteger)Droplist.GetReward(null, main)).Value);
	}
}
