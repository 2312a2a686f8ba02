using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire with what the bailiff did for it.
/// </summary>
public class EventBailiffReport : EmpireEvent
{
	public EventBailiffReport(Empire empire, List<AuctionInstruction> instructions)
		: base(empire)
	{
		this.Instructions = instructions;
	}

	public List<AuctionInstruction> Instructions { get; private set; }
}
