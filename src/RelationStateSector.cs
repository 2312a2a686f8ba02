// The game's sector showing the relation state with a group of empires on the diplomacy screen.
using System.Collections.Generic;

public class RelationStateSector : GuiBehaviour
{
	public AgePrimitiveLineRadial FirstRadialLine;

	public GuiEmpire WatchingGuiEmpire { get; private set; }

	public List<GuiEmpire> InspectedGuiEmpiresGroup { get; private set; }

	public float StartAngle { get; private set; }

	public float EndAngle { get; private set; }

	public bool Dimmed { get; private set; }

	/// <summary>
	/// Stores the empires and the angle span; the client window is not kept.
	/// </summary>
	public void Bind(GuiEmpire watchingGuiEmpire, List<GuiEmpire> inspectedGuiEmpiresGroup, float startAngle, float endAngle, GuiWindow client)
	{
		this.WatchingGuiEmpire = watchingGuiEmpire;
		this.InspectedGuiEmpiresGroup = inspectedGuiEmpiresGroup;
		this.StartAngle = startAngle;
		this.EndAngle = endAngle;
	}

	/// <summary>
	/// Clears only the empires; the angles and the dimming flag keep their last values.
	/// </summary>
	public void Unbind()
	{
		this.WatchingGuiEmpire = null;
		this.InspectedGuiEmpiresGroup = null;
	}

	/// <summary>
	/// Only sets the flag; the two dimming methods touch nothing else.
	/// </summary>
	public void EnableDimming()
	{
		this.Dimmed = true;
	}

	public void DisableDimming()
	{
		this.Dimmed = false;
	}
}
