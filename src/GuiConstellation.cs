/*
 * Wraps a constellation and an optional ownership status for tooltips and panels, producing
 * color-tagged text. Each colored string is built as a hex color key, then the content, then
 * #REVERT#. The owner, colony count and threshold come from the status object. When no status was
 * given, Owner falls back to a "no owner" label and the count and threshold methods return null.
 * Discoverer reads only the constellation itself.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiConstellation : GuiWrapper, IConstellationProvider
{
	/// <summary>
	/// Name of a GUI color that is resolved through Gui.GetColor for labels, placeholders and
	/// counts.
	/// </summary>
	public readonly StaticString ColorLabelVariable = new StaticString("ColorLabelVariable");

	public readonly StaticString ColorNonInteractiveText = new StaticString("ColorNonInteractiveText");

	public static readonly StaticString PanelFeatureConstellationBonusTitle = new StaticString("%PanelFeatureConstellationBonusTitle");

	public static readonly StaticString PanelFeatureConstellationOwnerTitle = new StaticString("%PanelFeatureConstellationOwnerTitle");

	public static readonly StaticString PanelFeatureConstellationDiscovererTitle = new StaticString("%PanelFeatureConstellationDiscovererTitle");

	public static readonly StaticString PanelFeatureConstellationNotDiscoveredDescription = new StaticString("%PanelFeatureConstellationNotDiscoveredDescription");

	public static readonly StaticString PanelFeatureConstellationOwnershipDescription = new StaticString("%PanelFeatureConstellationOwnershipDescription");

	public static readonly StaticString PanelFeatureConstellationOwnershipGhostFactionDescription = new StaticString("%PanelFeatureConstellationOwnershipGhostFactionDescription");

	public static readonly StaticString PanelFeatureConstellationNoOwnershipDescription = new StaticString("%PanelFeatureConstellationNoOwnershipDescription");

	public static readonly StaticString PanelFeatureConstellationNoOwnerTitle = new StaticString("%PanelFeatureConstellationNoOwnerTitle");

	private readonly StaticString tooltipClass = new StaticString("Constellation");

	public Constellation Constellation
	{
		get;
		private set;
	}

	public IConstellationOwnershipStatus ConstellationStatus
	{
		get;
		private set;
	}

	public override string TooltipClass
	{
		get
		{
			return this.tooltipClass;
		}
	}

	/// <summary>
	/// The base wrapper is named after the constellation's runtime type name, not after the
	/// constellation itself. The status may be left null.
	/// </summary>
	public GuiConstellation(Constellation constellation, IConstellationOwnershipStatus constellationStatus = null) : base(constellation.GetType().ToString())
	{
		this.Constellation = constellation;
		this.ConstellationStatus = constellationStatus;
	}

	/// <summary>
	/// When there is an owner, the color comes from GetLocalizedOwner's out parameter, which
	/// replaces the white initial value. Otherwise the localized no-owner title is shown in the
	/// label color.
	/// </summary>
	public string Owner()
	{
		string ownerText = string.Empty;
		if (this.ConstellationStatus != null && this.ConstellationStatus.HasOwner())
		{
			UnityEngine.Color white = UnityEngine.Color.white;
			string localizedOwner = this.ConstellationStatus.GetLocalizedOwner(out white);
			string ownerColorKey = AgeUtils.ColorToHexaKey(white);
			ownerText = string.Format("{0}{1}{2}", ownerColorKey, localizedOwner, "#REVERT#");
		}
		else
		{
			string labelColorKey = AgeUtils.ColorToHexaKey(Gui.GetColor(this.ColorLabelVariable, false));
			ownerText = string.Format("{0}{1}{2}", labelColorKey, Gui.Localize(GuiConstellation.PanelFeatureConstellationNoOwnerTitle), "#REVERT#");
		}
		return ownerText;
	}

	/// <summary>
	/// GetLeaderName formats the discoverer text itself, with no color key added here. When there
	/// is no discoverer, the no-owner title is reused as the placeholder text.
	/// </summary>
	public string Discoverer()
	{
		string discovererText = string.Empty;
		if (this.Constellation.DiscoverEmpire != null)
		{
			GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Constellation.DiscoverEmpire);
			discovererText = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle");
		}
		else
		{
			string labelColorKey = AgeUtils.ColorToHexaKey(Gui.GetColor(this.ColorLabelVariable, false));
			discovererText = string.Format("{0}{1}{2}", labelColorKey, Gui.Localize(GuiConstellation.PanelFeatureConstellationNoOwnerTitle), "#REVERT#");
		}
		return discovererText;
	}

	/// <summary>
	/// Returns null when no status was supplied, so callers must handle null. Example: 3 player
	/// colonies give "3", or "3" wrapped in the label color when colorized is true.
	/// </summary>
	public string GetCurrentSystemNumber(bool colorized = false)
	{
		if (this.ConstellationStatus != null)
		{
			if (colorized)
			{
				return string.Format("{0}{1}{2}", AgeUtils.ColorToHexaKey(Gui.GetColor(this.ColorLabelVariable, false)), this.ConstellationStatus.GetColoniesCount(Gui.PlayerEmpire), "#REVERT#");
			}
			return this.ConstellationStatus.GetColoniesCount(Gui.PlayerEmpire).ToString();
		}
		return null;
	}

	/// <summary>
	/// Same shape as GetCurrentSystemNumber, but it shows the ownership threshold, which does not
	/// depend on the player empire.
	/// </summary>
	public string GetRequiredSystemNumber(bool colorized = false)
	{
		if (this.ConstellationStatus != null)
		{
			if (colorized)
			{
				return string.Format("{0}{1}{2}", AgeUtils.ColorToHexaKey(Gui.GetColor(this.ColorLabelVariable, false)), this.ConstellationStatus.GetOwnershipThreshold(), "#REVERT#");
			}
			return this.ConstellationStatus.GetOwnershipThreshold().ToString();
		}
		return null;
	}

	/// <summary>
	/// Resolves the color once before the loop and applies it as the tint of every
	/// AgePrimitiveLabel returned for the effects table.
	/// </summary>
	public void ChangeEffectsLinesColor(AgeTransform effectsTable, StaticString colorGuiElementName)
	{
		System.Collections.Generic.IEnumerable<AgePrimitiveLabel> children = effectsTable.GetChildren<AgePrimitiveLabel>(true);
		UnityEngine.Color color = Gui.GetColor(colorGuiElementName, false);
		foreach (AgePrimitiveLabel effectLabel in children)
		{
			effectLabel.TintColor = color;
		}
	}
}
