/*
 * Exposes the names of the plays that affect the implementer, as a list of strings.
 */
using System.Collections.Generic;

public interface IAffectingPlaysProvider
{
	List<string> AffectingPlayNames { get; }
}
