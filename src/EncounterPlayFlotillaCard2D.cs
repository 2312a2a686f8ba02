/*
 * Draws the 2D overlay for one flotilla card: a range icon, a gauge of the flotilla's average
 * efficiency at its optimal range, an optional gauge for a ship being dragged, and a tooltip. Bind
 * attaches the panel to a 3D card, places it over that card's anchor point and subscribes to the
 * card's ship-list event, so each change triggers an immediate refresh; Unbind detaches that
 * handler and drops the tutorial key. Refresh reads FlotillaData and Card3D, so Bind must run
 * first. A tutorial key is registered while the flotilla is valid and removed when it turns
 * invalid or the panel is unbound.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;

public class EncounterPlayFlotillaCard2D : GuiPanel
{
	public AgePrimitiveSector EfficiencyGauge;

	public AgePrimitiveSector CurrentDraggedShipEfficiencyGauge;

	public AgeTransform RangeIconGroup;

	public AgePrimitiveImage RangeIcon;

	/// <summary>
	/// Key currently registered with the tutorial service, or null when none is; it is only built
	/// when TutorialKeyPrefix is non-empty.
	/// </summary>
	private string tutorialKey;

	public UnityEngine.Vector2 AnchorPoint { get; set; }

	public EncounterPlayFlotillaCard3D Card3D { get; set; }

	public IEncounterFlotillaRequestedData FlotillaData { get; private set; }

	public EncounterPlayShipItem CurrentDraggedShipItem { get; set; }

	public int Index { get; private set; }

	public string TutorialKeyPrefix { get; private set; }

	private UnityEngine.Color Color { get; set; }

	public void Bind(IEncounterFlotillaRequestedData flotillaData, EncounterPlayFlotillaCard3D card3D, UnityEngine.Color color, int index, string tutorialKeyPrefix)
	{
		this.FlotillaData = flotillaData;
		base.Dirty = true;
		base.Visible = true;
		this.Color = color;
		// Unsubscribing from the previous card first keeps a rebound panel from refreshing on an
		// old card's changes, and from getting two subscriptions when rebound to the same card.
		if (this.Card3D != null)
		{
			this.Card3D.OnShipListChanged -= this.EncounterPlayFlotillaCard3D_OnShipListChanged;
		}
		this.Card3D = card3D;
		this.Card3D.OnShipListChanged += this.EncounterPlayFlotillaCard3D_OnShipListChanged;
		this.AnchorPoint = this.Card3D.AnchorPoint;
		// Centers the panel horizontally on the anchor with its bottom edge on it: anchor (400,
		// 300), width 120 and height 80 give X 340 and Y 220.
		base.AgeTransform.X = this.AnchorPoint.x - base.AgeTransform.Width * 0.5f;
		base.AgeTransform.Y = this.AnchorPoint.y - base.AgeTransform.Height;
		this.Index = index;
		this.TutorialKeyPrefix = tutorialKeyPrefix;
	}

	public void Unbind()
	{
		// Card3D is dereferenced without a check, so Unbind is only valid after Bind.
		this.Card3D.OnShipListChanged -= this.EncounterPlayFlotillaCard3D_OnShipListChanged;
		this.Card3D = null;
		this.FlotillaData = null;
		this.CurrentDraggedShipItem = null;
		if (!string.IsNullOrEmpty(this.tutorialKey))
		{
			// If the service cannot be found, the key is kept and removal is tried again on the
			// next Unbind.
			ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
			if (service != null)
			{
				service.RemoveKey(this.tutorialKey);
				this.tutorialKey = null;
			}
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		// The range name drives both the icon texture name and the efficiency lookups below.
		string rangeName = (string)this.FlotillaData.FlotillaDefinition.OptimalRangeName;
		this.RangeIcon.Image = Gui.GetTexture("FlotillaRange" + rangeName, Gui.ImageSize.Large, null);
		AgeModifierSet component = this.RangeIcon.GetComponent<AgeModifierSet>();
		if (component != null)
		{
			// Only ranks 4 and 5 of the modifier set take the flotilla color; other ranks keep
			// their own tint.
			Gui.OverrideTintColorRGBAtRank(component, "AgePrimitiveImage", this.Color.r, this.Color.g, this.Color.b, 4);
			Gui.OverrideTintColorRGBAtRank(component, "AgePrimitiveImage", this.Color.r, this.Color.g, this.Color.b, 5);
		}
		float averageRangeEfficiency = GuiBattleHelpers.GetAverageRangeEfficiency(this.FlotillaData.ShipsData, rangeName);
		// Efficiency is read as a fraction of a full circle: 0.75 gives a 270-degree sector.
		this.EfficiencyGauge.MaxAngle = averageRangeEfficiency * 360f;
		this.EfficiencyGauge.TintColor = this.Color;
		if (!string.IsNullOrEmpty(this.TutorialKeyPrefix))
		{
			if (this.FlotillaData.IsFlotillaValid)
			{
				base.AgeTransform.Enable = true;
				if (string.IsNullOrEmpty(this.tutorialKey))
				{
					// The key is added once per binding and reused by later refreshes; the index
					// is shown 1-based, so prefix "P" and Index 0 give
					// "P_EncounterPlayFlotillaCard1".
					this.tutorialKey = string.Format("{0}_EncounterPlayFlotillaCard{1}", this.TutorialKeyPrefix, this.Index + 1);
					ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
					Gui.AssertNotNull(service);
					service.AddKey(this.tutorialKey);
				}
			}
			else
			{
				base.AgeTransform.Enable = false;
				if (!string.IsNullOrEmpty(this.tutorialKey))
				{
					ITutorialManagementService service2 = Services.GetService<ITutorialManagementService>();
					Gui.AssertNotNull(service2);
					service2.RemoveKey(this.tutorialKey);
					this.tutorialKey = null;
				}
			}
		}
		// Follows the same hide rule as the 3D card, so the overlay disappears together with an
		// invalid flotilla's card.
		if (this.Card3D.HideIfInvalid)
		{
			base.AgeTransform.Visible = this.FlotillaData.IsFlotillaValid;
		}
		if (this.CurrentDraggedShipItem != null && this.FlotillaData.IsFlotillaValid)
		{
			this.CurrentDraggedShipEfficiencyGauge.AgeTransform.Visible = true;
			GuiShip guiShip = new GuiShip(this.CurrentDraggedShipItem.ShipData.Ship);
			// Picks the dragged ship's efficiency at this flotilla's range; if no entry matches,
			// FirstOrDefault yields a default pair whose value is 0 and the gauge collapses. A
			// value of 0.5 gives 180 degrees.
			this.CurrentDraggedShipEfficiencyGauge.MaxAngle = guiShip.GetRangeEfficiencies().FirstOrDefault((KeyValuePair<StaticString, float> kvp) => kvp.Key == rangeName).Value * 360f;
		}
		else
		{
			this.CurrentDraggedShipEfficiencyGauge.AgeTransform.Visible = false;
		}
		base.AgeTransform.AgeTooltip.Content = Gui.Localize("%AdvancedPlayFlotillaRangeAndEfficiencyDescription", new object[]
		{
			Gui.GetLocalizedTitle("FlotillaRange" + rangeName, false),
			averageRangeEfficiency.ToString(0, true, false)
		});
	}

	/// <summary>
	/// Subscribed in Bind, so any ship added to or removed from the bound 3D card redraws this
	/// overlay at once.
	/// </summary>
	private void EncounterPlayFlotillaCard3D_OnShipListChanged(EncounterPlayShipCard3D card)
	{
		this.RefreshNow();
	}
}
