/*
 * Records one tradable's quantity, value and demand at a given turn; they are copied at
 * construction and read-only afterwards. All four values are saved as attributes, so
 * SerializeElements has nothing to write.
 */
using Cyrotor;
using Cyrotor.Serialization;

public class TradableSnapshot : ISerializable
{
    #region Constructor

    public TradableSnapshot(Tradable tradable, int turn)
    {
        this.Turn = turn;
        this.Quantity = tradable.Quantity;
        this.Value = tradable.Value;
        this.Demand = tradable.Demand;
    }

    private TradableSnapshot()
    { }

    #endregion    

    #region Properties

    public int Turn { get; private set; }

    public int Quantity { get; private set; }

    public float Value { get; private set; }

    public float Demand { get; private set; }

    #endregion

    #region ISerializable

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Turn = serializer.SerializeAttribute<int>("Turn", this.Turn);
        this.Quantity = serializer.SerializeAttribute("Quantity", this.Quantity);
        this.Value = serializer.SerializeAttribute("Value", this.Value);
        this.Demand = serializer.SerializeAttribute("Demand", this.Demand);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    { }
    #endregion
}
