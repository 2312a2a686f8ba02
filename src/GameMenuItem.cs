/*
 * Switches a game menu button between showing its label on the right or on the left. Each call
 * shows one label, hides the other and anchors the button, blur and icon groups to the opposite
 * side.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GameMenuItem : GuiBehaviour
{
	public AgeTransform ButtonAgeTransform;

	public AgeTransform BlurGroup;

	public AgeTransform IconGroup;

	public AgePrimitiveLabel LabelRight;

	public AgePrimitiveLabel LabelLeft;

	public AgeModifierSet Modifier;

	/// <summary>
	/// The groups attach to the left edge so the right label has room.
	/// </summary>
	public void ShowRightLabel()
	{
		this.LabelRight.Visible = true;
		this.LabelLeft.Visible = false;
		this.ButtonAgeTransform.AttachRight = false;
		this.ButtonAgeTransform.AttachLeft = true;
		this.BlurGroup.AttachRight = false;
		this.BlurGroup.AttachLeft = true;
		this.IconGroup.AttachRight = false;
		this.IconGroup.AttachLeft = true;
	}

	/// <summary>
	/// Mirrors ShowRightLabel: the groups attach to the right edge and the left label is shown.
	/// </summary>
	public void ShowLeftLabel()
	{
		this.LabelLeft.Visible = true;
		this.LabelRight.Visible = false;
		this.ButtonAgeTransform.AttachLeft = false;
		this.ButtonAgeTransform.AttachRight = true;
		this.BlurGroup.AttachLeft = false;
		this.BlurGroup.AttachRight = true;
		this.IconGroup.AttachLeft = false;
		this.IconGroup.AttachRight = true;
	}
}
