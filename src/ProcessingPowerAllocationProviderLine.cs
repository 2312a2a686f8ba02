/// <summary>
/// One line of the processing power allocation list, showing one provider.
/// </summary>
public class ProcessingPowerAllocationProviderLine : GuiBehaviour
{
	public IProcessingPowerAllocationProvider Provider { get; private set; }

	public void Refresh(IProcessingPowerAllocationProvider provider)
	{
		this.Provider = provider;
	}
}
