/*
 * Presents a temporary effect definition, optionally paired with a live effect instance, for
 * tooltips and duration panels. With a live effect, the title and description are localized with
 * its remaining turns as the argument, and RemainingTurns reports those turns. Without one,
 * alternate texts from an extended GUI element are preferred and RemainingTurns is -1. The total
 * duration comes from the definition for the owning empire.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Simulation;

public class GuiTemporaryEffect : GuiWrapper, ITitleProvider, IDescriptionProvider, IDescriptorEffectProvider, IDurationProvider
{
	private Empire ownerEmpire;
	private TemporaryEffect temporaryEffect;
	/// <summary>
	/// Starts as false but is set by the only constructor, whose parameter defaults to true.
	/// </summary>
	private bool privateShowDuration = false;

	public GuiTemporaryEffect(TemporaryEffectDefinition temporaryEffectDefinition, Empire empire, TemporaryEffect effect = null, bool showDuration = true) : base("TemporaryEffect" + temporaryEffectDefinition.Name)
	{
		this.Definition = temporaryEffectDefinition;
		this.ownerEmpire = empire;
		this.temporaryEffect = effect;
		this.privateShowDuration = showDuration;
	}

	public TemporaryEffectDefinition Definition
	{
		get;
		private set;
	}

	public override string TooltipClass
	{
		get { return "TemporaryEffect"; }
	}

	public override string Title
	{
		get
		{
			// Without a GUI element the title is empty, and a warning is logged on every read.
			if (this.guiElement == null)
			{
				Gui.LogWarning("Missing GuiElement for GuiTemporaryEffect " + this.Name);
				return string.Empty;
			}

			if (this.temporaryEffect != null)
			{
				// The remaining turn count is highlighted and passed as the format argument, e.g.
				// 3 turns supplies a highlighted 3.
				return Gui.Localize(this.guiElement.Title, Gui.HighlightText(this.temporaryEffect.RemainingTurns.ToString()));
			}

			Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiTitle = this.guiElement as Cyrotor.Unity.Gui.ExtendedGuiElement;
			if (extendedGuiTitle != null && !string.IsNullOrEmpty(extendedGuiTitle.AltTitle))
			{
				return Gui.Localize(extendedGuiTitle.AltTitle);
			}

			return Gui.Localize(this.guiElement.Title);
		}
	}

	public override string Description
	{
		get
		{
			if (this.guiElement == null)
			{
				Gui.LogWarning("Missing GuiElement for GuiTemporaryEffect " + this.Name);
				return string.Empty;
			}

			if (this.temporaryEffect != null)
			{
				return Gui.Localize(this.guiElement.Description, Gui.HighlightText(this.temporaryEffect.RemainingTurns.ToString()));
			}

			Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiTitle = this.guiElement as Cyrotor.Unity.Gui.ExtendedGuiElement;
			if (extendedGuiTitle != null && !string.IsNullOrEmpty(extendedGuiTitle.AltDescription))
			{
				return Gui.Localize(extendedGuiTitle.AltDescription);
			}

			return Gui.Localize(this.guiElement.Description);
		}
	}

	public StaticString DurationLocalizationKey
	{
		get
		{
			// Returns an empty key when showDuration was false, so the total duration gets no
			// label.
			if (this.privateShowDuration)
			{
				return PanelFeatureDuration.DurationLocalization;
			}

			return StaticString.Empty;
		}
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get { return PanelFeatureDuration.RemainingTurnsLocalization; }
	}

	public StaticString DefaultClass
	{
		get { return "ClassPlanet"; }
	}

	public int DurationTurns
	{
		get { return this.Definition.GetDuration(this.ownerEmpire); }
	}

	public int RemainingTurns
	{
		get
		{
			if (this.temporaryEffect != null)
			{
				return this.temporaryEffect.RemainingTurns;
			}

			// -1 marks that no live effect is attached.
			return -1;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.Definition.GetDescriptors();
	}
}
