/*
 * Exposes a garrison list beside an Empire, both as read-only properties.
 */
using System.Collections.Generic;

public interface IGarrisonsListProvider
{
	List<Garrison> Garrisons
	{
		get;
	}

	Empire Empire
	{
		get;
	}
}
