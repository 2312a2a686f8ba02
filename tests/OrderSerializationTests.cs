/*
 * Checks that game orders and construction costs survive a round trip through binary form. Each
 * test writes a value with BinaryWriter into a MemoryStream, rewinds, reads it back into a fresh
 * instance with BinaryReader and compares fields. The last assertion of each test needs the read
 * to end exactly at the stream's end, so writer and reader must agree on how many bytes each value
 * takes.
 */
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
		// Rewinding is needed because writing leaves the position at the end, where the reader
		// would find no bytes.
		stream.Position = 0L;
		// Built with values unlike the sent ones, so the checks below pass only if Unpack replaces
		// them.
		OrderAchieveVictory received = new OrderAchieveVictory(0, "Other");
		received.Unpack(new BinaryReader(stream));
		Assert.Equal(new int[] { 2, 5 }, received.EmpireIndexes);
		Assert.Equal(new StaticString[] { "VictoryEconomy", "VictoryScience" }, received.VictoryTypes);
		Assert.Equal(stream.Length, stream.Position);
	}

	[Fact]
	public void ARevealAroundOrderReachesTheClientsWithItsPosition()
	{
		OrderRevealAround sent = new OrderRevealAround(1, new Cyrotor.Unity.Framework.GalaxyPosition(12f, -3f), 5f, true);
		MemoryStream stream = new MemoryStream();
		sent.Pack(new BinaryWriter(stream));
		stream.Position = 0L;
		OrderRevealAround received = new OrderRevealAround(0);
		received.Unpack(new BinaryReader(stream));
		Assert.Equal(12f, received.Position.X);
		Assert.Equal(-3f, received.Position.Y);
		Assert.Equal(5f, received.Range);
		Assert.Equal(stream.Length, stream.Position);
	}

	[Fact]
	public void ACostReadBackFromItsBinaryFormIsStillPaidOnCompletion()
	{
		ConstructionCost cost = new ConstructionCost("Industry", 30f, false, true);
		CustomConstructionCost customCost = new CustomConstructionCost();
		customCost.XmlSerializableResourceName = "Dust";
		customCost.XmlSerializableInterperterValue = "10";
		customCost.InstantOnCompletion = true;
		CustomAnonymousCost anonymousCost = new CustomAnonymousCost();
		anonymousCost.XmlSerializableInterpreterValue = "5";
		anonymousCost.InstantOnCompletion = true;
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		cost.Serialize(writer);
		customCost.Serialize(writer);
		anonymousCost.Serialize(writer);
		// All three costs share one stream and are read back in the order written, so each
		// Deserialize must stop exactly where the next value's bytes begin.
		stream.Position = 0L;
		BinaryReader reader = new BinaryReader(stream);
		ConstructionCost receivedCost = new ConstructionCost();
		receivedCost.Deserialize(reader);
		CustomConstructionCost receivedCustomCost = new CustomConstructionCost();
		receivedCustomCost.Deserialize(reader);
		CustomAnonymousCost receivedAnonymousCost = new CustomAnonymousCost();
		receivedAnonymousCost.Deserialize(reader);
		Assert.True(receivedCost.InstantOnCompletion);
		Assert.Equal(30f, receivedCost.Value);
		Assert.True(receivedCustomCost.InstantOnCompletion);
		Assert.Equal("10", receivedCustomCost.XmlSerializableInterperterValue);
		Assert.True(receivedAnonymousCost.InstantOnCompletion);
		Assert.Equal("5", receivedAnonymousCost.XmlSerializableInterpreterValue);
		Assert.Equal(stream.Length, stream.Position);
	}
}
