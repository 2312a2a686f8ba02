/*
 * Per-node blockade record of a trading route. It stores which empire, if any, hard- or
 * soft-blockades the node, the leech ratio possible and the ratio applied, whether the node is an
 * endpoint, and the income lost there. An index of -1 means no blockade of that kind, and the two
 * boolean properties derive from it.
 */
using Cyrotor.Serialization;

public class TradingRouteBlockadedNodeInfo : ISerializable
{
	public TradingRouteBlockadedNodeInfo()
	{
		this.IsBeingHardBlockadedByEmpireIndex = -1;
		this.IsBeingSoftBlockadedByEmpireIndex = -1;
		this.IsHeadquarter = false;
		this.IsSubsidiary = false;
		this.LostIncome = new ResourceIncome();
	}

	public bool IsBeingHardBlockaded
	{
		get
		{
			return this.IsBeingHardBlockadedByEmpireIndex != -1;
		}
	}

	public bool IsBeingSoftBlockaded
	{
		get
		{
			return this.IsBeingSoftBlockadedByEmpireIndex != -1;
		}
	}

	public int IsBeingHardBlockadedByEmpireIndex { get; set; }

	public int IsBeingSoftBlockadedByEmpireIndex { get; set; }

	/// <summary>
	/// Potential is the guard's blockade power. Effective is what ComputeIncome applied, which on
	/// interior nodes is capped by the income still left.
	/// </summary>
	public float PotentialSoftBlockadeLeechRatio { get; set; }

	public float EffectiveSoftBlockadeLeechRatio { get; set; }

	public bool IsHeadquarter { get; set; }

	public bool IsSubsidiary { get; set; }

	/// <summary>
	/// SetLeechedIncome fills this with the share of raw income leeched at this node.
	/// </summary>
	public ResourceIncome LostIncome { get; set; }

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.IsBeingHardBlockadedByEmpireIndex = serializer.SerializeAttribute<int>("IsBeingHardBlockadedByEmpireIndex", this.IsBeingHardBlockadedByEmpireIndex);
		this.IsBeingSoftBlockadedByEmpireIndex = serializer.SerializeAttribute<int>("IsBeingSoftBlockadedByEmpireIndex", this.IsBeingSoftBlockadedByEmpireIndex);
		this.PotentialSoftBlockadeLeechRatio = serializer.SerializeAttribute<float>("PotentialSoftBlockadeLeechRatio", this.PotentialSoftBlockadeLeechRatio);
		this.EffectiveSoftBlockadeLeechRatio = serializer.SerializeAttribute<float>("EffectiveSoftBlockadeLeechRatio", this.EffectiveSoftBlockadeLeechRatio);
		this.IsHeadquarter = serializer.SerializeAttribute<bool>("IsHeadquarter", this.IsHeadquarter);
		this.IsSubsidiary = serializer.SerializeAttribute<bool>("IsSubsidiary", this.IsSubsidiary);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.LostIncome = serializer.SerializeElement<ResourceIncome>("LostIncome", this.LostIncome);
	}
}
