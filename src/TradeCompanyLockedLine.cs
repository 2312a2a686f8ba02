/// <summary>
/// A line of the trade companies panel for a company not founded yet: how far the empire is from
/// unlocking it.
/// </summary>
public class TradeCompanyLockedLine : GuiBehaviour
{
	public AgeTransform ProgressGauge;

	public AgeTransform NextUnlockGroup;

	/// <summary>
	/// From 0 to 1.
	/// </summary>
	public float Percentage { get; private set; }

	public bool IsNextUnlock { get; private set; }

	public void Refresh(float percentage, bool isNextUnlock)
	{
		this.Percentage = percentage;
		this.IsNextUnlock = isNextUnlock;
		if (this.ProgressGauge != null)
		{
			this.ProgressGauge.PercentRight = 100f * percentage;
		}

		if (this.NextUnlockGroup != null)
		{
			this.NextUnlockGroup.Visible = isNextUnlock;
		}
	}

	/// <summary>
	/// The line is about to be destroyed by its table.
	/// </summary>
	public void PrepareDestruction()
	{
		this.Percentage = 0f;
		this.IsNextUnlock = false;
	}
}
