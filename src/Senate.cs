using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An empire's senate: its simulation object carries the government and the laws in force.
/// </summary>
public class Senate : SimulationObjectWrapper
{
	public Senate() : base(new StaticString("Senate"))
	{
	}

	public event EventHandler<GovernmentChangeEventArgs> OnGovernmentChanged;

	public event EventHandler OnNumberOfNewlyActiveLawSlotsChanged;

	public Empire Empire { get; set; }

	// Set once the last election was counted.
	public int ElectionResultCode { get; set; }

	public int NumberOfNewlyActiveLawSlots { get; private set; }

	public void SetNumberOfNewlyActiveLawSlots(int count)
	{
		if (this.NumberOfNewlyActiveLawSlots == count)
		{
			return;
		}
		this.NumberOfNewlyActiveLawSlots = count;
		if (this.OnNumberOfNewlyActiveLawSlotsChanged != null)
		{
			this.OnNumberOfNewlyActiveLawSlotsChanged(this, EventArgs.Empty);
		}
	}

	protected virtual void OnGovernmentChange()
	{
		if (this.OnGovernmentChanged != null)
		{
			this.OnGovernmentChanged(this, new GovernmentChangeEventArgs(this));
		}
	}
}
