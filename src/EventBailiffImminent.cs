using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire whose resources (by name) the bailiff is about to auction.
/// </summary>
public class EventBailiffImminent : EmpireEvent
{
	public EventBailiffImminent(Empire empire, List<StaticString> resourceNames)
		: base(empire)
	{
		this.ResourceNames = resourceNames;
	}

	public List<StaticString> ResourceNames { get; private set; }
}
