/*
 * Exposes the GUI time bubbles to display as a sequence.
 */
using System.Collections.Generic;

public interface ITimeBubblesProvider
{
	IEnumerable<GuiTimeBubble> GetTimeBubbles();
}
