/*
 * Event on a game node that lists stolen resources, with each amount scaled by the ratio.
 */
using System.Collections.Generic;

public class EventResourcesStolenFromPirates : EventOnGameNode
{
	public EventResourcesStolenFromPirates(Empire empire, GameNode gameNode, Dictionary<Cyrotor.StaticString, float> resources, float ratio) : base(empire, gameNode)
	{
		// A new dictionary is filled, so the caller's dictionary is left unmodified. For example,
		// an amount of 100 at ratio 0.25 is stored as 25.
		this.Resources = new Dictionary<Cyrotor.StaticString, float>();
		foreach (KeyValuePair<Cyrotor.StaticString, float> keyValuePair in resources)
		{
			this.Resources[keyValuePair.Key] = keyValuePair.Value * ratio;
		}
	}

	public Dictionary<Cyrotor.StaticString, float> Resources { get; private set; }
}
