/*
 * A 3D card for one flotilla, extending the ship card with flotilla data. Its ships come from
 * FlotillaData, validity drives Enable (and Visible when HideIfInvalid is set), and RefreshInfo
 * paints the index badge and a label with the command-point cost or the unlock requirements. The
 * container sets its properties before it is refreshed, and AnchorPoint gives the 2D overlay its
 * screen position.
 */
using System.Collections.Generic;

public class EncounterPlayFlotillaCard3D : EncounterPlayShipCard3D
{
	public AgeTransform AnchorFor2DCard;

	public EncounterPlayFlotillaIndex3D FlotillaIndex;

	public AgeTransform FlotillaDominanceStar;

	public AgePrimitiveLabel CommandPointsLabel;

	public UnityEngine.Vector2 AnchorPoint
	{
		get
		{
			// Extents are recomputed before reading the position so the point reflects the current
			// layout; the global position is then converted into the screen's camera space.
			this.AnchorFor2DCard.ComputeExtents(0f, 0f);
			return this.AnchorFor2DCard.Screen.LocalToCameraPoint(this.AnchorFor2DCard.GetGlobalPosition().position);
		}
	}

	public IEncounterFlotillaRequestedData FlotillaData { get; set; }

	public string OpposingFlotillaRange { get; set; }

	public int VisualFlotillaIndex { get; set; }

	public bool ShowCommandPoints { get; set; }

	public bool HideIfInvalid { get; set; }

	public override IEnumerable<IEncounterShipRequestedData> ShipsData
	{
		get
		{
			// Enumerates FlotillaData.ShipsData afresh on each pass, so FlotillaData must be set
			// before the sequence is read.
			foreach (IEncounterShipRequestedData shipData in this.FlotillaData.ShipsData)
			{
				yield return shipData;
			}
			yield break;
		}
	}

	public override bool Refresh(bool forceRefresh = false)
	{
		// A hidden or unbound card is not refreshed and reports false.
		if (this.hiddenCard || this.FlotillaData == null)
		{
			return false;
		}
		bool result = base.Refresh(false);
		base.AgeTransform.Enable = this.FlotillaData.IsFlotillaValid;
		if (this.HideIfInvalid)
		{
			base.AgeTransform.Visible = this.FlotillaData.IsFlotillaValid;
		}
		return result;
	}

	protected override void RefreshFighterBomberData(EncounterFighterBomberCard2D fighterBomberCard, bool useSetup)
	{
		fighterBomberCard.Refresh(this.FlotillaData, useSetup);
	}

	protected override void RefreshInfo()
	{
		base.RefreshInfo();
		this.FlotillaIndex.Bind(this.VisualFlotillaIndex, this.Color, this.FlotillaData.IsFlotillaValid);
		// Both are hidden first so each branch below only turns on what applies; this method never
		// shows the star.
		this.FlotillaDominanceStar.Visible = false;
		this.CommandPointsLabel.Visible = false;
		if (this.ShowCommandPoints)
		{
			// A valid flotilla shows its command-point cost only when that cost is positive; with
			// a zero cost the label stays hidden.
			if (this.FlotillaData.IsFlotillaValid && this.FlotillaData.FlotillaDefinition.CommandPointsMin > 0)
			{
				this.CommandPointsLabel.Visible = true;
				this.CommandPointsLabel.Text = Gui.Localize("%AdvancedPlayFlotillaCPTitle", new object[]
				{
					this.FlotillaData.FlotillaDefinition.CommandPointsMin
				});
			}
			else if (!this.FlotillaData.IsFlotillaValid)
			{
				int uicommandPointsMinForUnlock = this.FlotillaData.FlotillaDefinition.UICommandPointsMinForUnlock;
				int uishipsMinForUnlock = this.FlotillaData.FlotillaDefinition.UIShipsMinForUnlock;
				// For an invalid flotilla the message lists whichever unlock requirements are
				// positive: 4 command points and 0 ships show only the command-point message, and
				// both at zero leave the label hidden.
				if (uicommandPointsMinForUnlock > 0 && uishipsMinForUnlock > 0)
				{
					this.CommandPointsLabel.Visible = true;
					this.CommandPointsLabel.Text = Gui.Localize("%AdvancedPlayFlotillaUnlockCPAndShipsTitle", new object[]
					{
						uicommandPointsMinForUnlock,
						uishipsMinForUnlock
					});
				}
				else if (uicommandPointsMinForUnlock > 0)
				{
					this.CommandPointsLabel.Visible = true;
					this.CommandPointsLabel.Text = Gui.Localize("%AdvancedPlayFlotillaUnlockCPTitle", new object[]
					{
						uicommandPointsMinForUnlock
					});
				}
				else if (uishipsMinForUnlock > 0)
				{
					this.CommandPointsLabel.Visible = true;
					this.CommandPointsLabel.Text = Gui.Localize("%AdvancedPlayFlotillaUnlockShipsTitle", new object[]
					{
						uishipsMinForUnlock
					});
				}
			}
		}
	}

	protected override void RecomputeCardRects(float cardHeight)
	{
		base.RecomputeCardRects(cardHeight);
		if (this.AnchorFor2DCard != null)
		{
			// Puts the anchor at the vertical middle of the card rect: y 10 and height 200 give
			// 110.
			this.AnchorFor2DCard.Y = this.localCardRect.y + 0.5f * this.localCardRect.height;
		}
	}

	public delegate void FlotillaCardCallback(EncounterPlayFlotillaCard3D card);
}
