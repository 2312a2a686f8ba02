/*
 * Exposes a sequence of ownership entries, each one an IOwnershipProvider.
 */
using System.Collections.Generic;

public interface IOwnershipsProvider
{
	IEnumerable<IOwnershipProvider> Ownerships { get; }
}
