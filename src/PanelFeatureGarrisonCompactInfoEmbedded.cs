/*
 * Shows a compact garrison summary: a colored title, command points, the total ship count, ship
 * counts by size, health, and offensive and defensive power. Initialize creates the fixed list of
 * four ship sizes and the count dictionary, and Bind uses both, so Initialize has to run before
 * Bind. Bind tallies the ships by size and then refreshes one row per listed size in fixed order,
 * dimming the sizes that have no ships. The target must provide a title, a color and garrison
 * info. Each missing interface goes through the overridden FailAndHide, which also writes the
 * message into the title label.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureGarrisonCompactInfoEmbedded : GuiPanelFeature
{
    public AgePrimitiveImage TitleBackground;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel CommandValue;
    public AgePrimitiveLabel ShipCountsLabel;
    public AgeTransform CountBySizeTable;
    public Transform CountBySizeDupletPrefab;
    public AgePrimitiveLabel HealthLabel;
    public AgePrimitiveLabel OffenseLabel;
    public AgePrimitiveLabel DefenseLabel;

    /// <summary>
    /// Rows are built from this list rather than from the sizes found, so each listed size gets a
    /// row; a ship whose Size is not listed is counted but gets no row.
    /// </summary>
    private List<string> sortedShipSizes;
    /// <summary>
    /// Holds the counts of the current Bind only, because it is cleared before each tally.
    /// </summary>
    private Dictionary<string, int> shipCountBySize;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }
        ITitleProvider titleProvider = this.target as ITitleProvider;
        if (titleProvider == null)
        {
            FailAndHide("Target '{0}' is not a ITitleProvider.", new object[]
            {
                this.target
            });
            return;
        }
        // The title is written before the color check, so a target without a color first shows its
        // title, which FailAndHide then replaces with the message.
        TitleLabel.Text = titleProvider.Title;
        IColorProvider colorProvider = this.target as IColorProvider;
        if (colorProvider == null)
        {
            FailAndHide("Target '{0}' is not a IColorProvider.", new object[]
            {
                this.target
            });
            return;
        }
        TitleLabel.TintColor = colorProvider.Color;
        this.TitleBackground.TintColor = colorProvider.Color;
        IGarrisonInfoProvider garrisonInfoProvider = this.target as IGarrisonInfoProvider;
        if (garrisonInfoProvider == null)
        {
            FailAndHide("Target '{0}' is not a IGarrisonInfoProvider.", new object[]
            {
                this.target
            });
            return;
        }
        this.CommandValue.Text = garrisonInfoProvider.CommandPoints.ToString(0, false, false);
        this.shipCountBySize.Clear();
        IEnumerable<GuiShip> guiShips = garrisonInfoProvider.GetGuiShips(true);
        int shipCount = 0;
        // Example tally: ships Small, Small and Large give {Small: 2, Large: 1} and a shipCount of
        // 3.
        foreach (GuiShip guiShip in guiShips)
        {
            if (this.shipCountBySize.ContainsKey(guiShip.Size))
            {
                this.shipCountBySize[guiShip.Size]++;
            }
            else
            {
                this.shipCountBySize.Add(guiShip.Size, 1);
            }
            shipCount++;
        }
        // Zero and one ship both use the singular format; only counts above 1 use the plural.
        if (shipCount > 1)
        {
            this.ShipCountsLabel.Text = Gui.Localize("%PanelFeatureShipCountFormatPlural", new object[]
            {
                shipCount.ToString()
            });
        }
        else
        {
            this.ShipCountsLabel.Text = Gui.Localize("%PanelFeatureShipCountFormatSingle", new object[]
            {
                shipCount.ToString()
            });
        }
        // Reserves and refreshes one row per entry of sortedShipSizes, in that order;
        // RefreshCountBySize reads the dictionary filled above.
        this.CountBySizeTable.ReserveChildren(this.sortedShipSizes.Count, this.CountBySizeDupletPrefab, "Item");
        this.CountBySizeTable.RefreshChildrenIList<string>(this.sortedShipSizes, new AgeTransform.RefreshTableItem<string>(this.RefreshCountBySize));
        float health = garrisonInfoProvider.Health;
        float maximumHealth = garrisonInfoProvider.MaximumHealth;
        // Amounts of 100000 or more pass true as FormatAmount's second argument and smaller ones
        // pass false; both are floored, and the label reads "health/maximum".
        string healthText = Gui.FormatAmount(health, health >= 100000f, Gui.Rounding.Floor, false, 0);
        string maximumHealthText = Gui.FormatAmount(maximumHealth, maximumHealth >= 100000f, Gui.Rounding.Floor, false, 0);
        this.HealthLabel.Text = string.Format("{0}/{1}", healthText, maximumHealthText);
        this.OffenseLabel.Text = garrisonInfoProvider.OffensiveMilitaryPower.ToString(0, false, false);
        this.DefenseLabel.Text = garrisonInfoProvider.DefensiveMilitaryPower.ToString(0, false, false);

        this.AgeTransform.ArrangeChildren(false);
    }

    public override void Unbind()
    {
        base.Unbind();
    }

    /// <summary>
    /// Puts the message into the title label before the base handling: only args[0] is substituted
    /// into the format, and with no arguments the raw format is shown.
    /// </summary>
    protected override void FailAndHide(string format, params object[] args)
    {
        if (args != null && args.Length > 0)
        {
            this.TitleLabel.Text = string.Format(format, args[0]);
        }
        else
        {
            this.TitleLabel.Text = format;
        }
        base.FailAndHide(format, args);
    }

    /// <summary>
    /// Creates the collections that Bind uses and fixes the row order as small, medium, large,
    /// mothership.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        this.shipCountBySize = new Dictionary<string, int>();
        this.sortedShipSizes = new List<string>();
        this.sortedShipSizes.Add(Ship.ShipSizeSmall);
        this.sortedShipSizes.Add(Ship.ShipSizeMedium);
        this.sortedShipSizes.Add(Ship.ShipSizeLarge);
        this.sortedShipSizes.Add(Ship.ShipSizeMothership);

        CountBySizeTable.StrictVisibility = true;
    }

    /// <summary>
    /// Each row gets the size's small texture and its count, and sizes absent from the dictionary
    /// show "0" at alpha 0.1. The row prefab must carry a ValueDuplet, because the component is
    /// used without a null check.
    /// </summary>
    private void RefreshCountBySize(AgeTransform item, string shipSize, int index)
    {
        ValueDuplet component = item.GetComponent<ValueDuplet>();
        component.Symbol.Image = Gui.GetTexture(shipSize, Gui.ImageSize.Small, null);
        if (this.shipCountBySize.ContainsKey(shipSize))
        {
            component.Value.Text = this.shipCountBySize[shipSize].ToString();
            item.Alpha = 1f;
        }
        else
        {
            component.Value.Text = "0";
            item.Alpha = 0.1f;
        }
    }
}
