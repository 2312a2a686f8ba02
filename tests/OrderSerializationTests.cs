using System.IO;
using Cyrotor;
using Xunit;

public class OrderSerializationTests
{
	[Fact]
	public void AnOrderReadBackFromItsPackedBytesCarriesTheSameValues()
	{
		OrderAchieveVictory sent = new OrderAchieveVictory(new int[] { 2, 5 }, new StaticString[] { "VictoryEconomy", "VictoryScience" });
		MemoryStream stream = new MemoryStream();
		sent.Pack(new BinaryWriter(stream));
		stream.Position = 0L;
		OrderAchieveVictory received = new OrderAchieveVictory(0, "Other");
		received.Unpack(new BinaryReader(stream));
		Assert.Equal(new int[] { 2, 5 }, received.EmpireIndexes);
		Assert.Equal(new StaticString[] { "VictoryEconomy", "VictoryScience" }, received.VictoryTypes);
		Assert.Equal(stream.Length, stream.Position);
	}
}
