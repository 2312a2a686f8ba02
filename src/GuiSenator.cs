/*
 * Wraps a senator so the GUI can show it, taking its title and image from the name of its politics
 * definition and reading its support value and support status from the senator.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiSenator : GuiWrapper
{
	public GuiSenator(Senator senator)
		: base(senator.Name)
	{
		this.Senator = senator;
	}

	public Senator Senator { get; private set; }

	public PoliticsDefinition PoliticsDefinition
	{
		get
		{
			return this.Senator.Politics;
		}
	}

	public float Support
	{
		get
		{
			// This is read live from the simulation property each time it is accessed.
			return this.Senator.GetPropertyValue(SimulationProperties.Senator.Support);
		}
	}

	public PoliticsSupportStatusDefinition SupportStatus
	{
		get
		{
			return this.Senator.CurrentPoliticsSupportStatusDefinition;
		}
	}

	public override string Title
	{
		get
		{
			return Gui.GetTitle(this.PoliticsDefinition.Name);
		}
	}

	public override Texture2D GetImage(StaticString size)
	{
		return Gui.GetTexture(this.Senator.Politics.Name, size, null);
	}
}
