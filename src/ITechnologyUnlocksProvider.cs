/*
 * Exposes the list of GUI unlocks for a technology.
 */
using System.Collections.Generic;

public interface ITechnologyUnlocksProvider
{
	List<GuiUnlock> TechnologyUnlocks { get; }
}
