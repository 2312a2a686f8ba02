/*
 * Tracks a bought boost by empire index, population name and remaining turns. RemoveEffects takes
 * the boost's descriptor back off that empire, and only those three values are saved.
 */
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// A growth boost an empire bought for one of its populations, for some turns. While it lasts, the
/// empire carries a descriptor named after the population.
/// </summary>
public class PopulationBoost : ISerializable
{
	/// <summary>
	/// Leaves EmpireIndex at 0 and PopulationName null until the attributes are read.
	/// </summary>
	public PopulationBoost()
	{
	}

	public PopulationBoost(int empireIndex, StaticString populationName, int duration)
	{
		this.EmpireIndex = empireIndex;
		this.PopulationName = populationName;
		this.RemainingTurns = duration;
	}

	public int EmpireIndex { get; private set; }

	public StaticString PopulationName { get; private set; }

	public int RemainingTurns { get; set; }

	public StaticString DescriptorName
	{
		get
		{
			return new StaticString("PopulationBoost" + this.PopulationName);
		}
	}

	public void RemoveEffects()
	{
		Game game = Game.GetGame();
		// An index outside the game's empire array, or an empty slot, leaves everything unchanged.
		if (game == null || this.EmpireIndex < 0 || this.EmpireIndex >= game.Empires.Length || game.Empires[this.EmpireIndex] == null)
		{
			return;
		}
		Empire empire = game.Empires[this.EmpireIndex];
		empire.RemoveDescriptorByName(this.DescriptorName);
		// Refresh makes the empire's properties drop the boost's effect.
		empire.Refresh(false);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
		this.PopulationName = serializer.SerializeAttribute<StaticString>("PopulationName", this.PopulationName);
		this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
