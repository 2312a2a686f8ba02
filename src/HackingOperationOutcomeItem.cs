/*
 * Shows one selectable outcome of a hacking operation as an icon, a title and an optional
 * parameter label. The item is laid out to the wider of the title and the parameter label. Bind
 * must come first: it stores the outcome, its index and the client, disables the item when the
 * outcome isn't valid, and runs the parameter layout. Clicking forces the toggle on and reports
 * the index to the client through the "OnToggleOutcome" message.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class HackingOperationOutcomeItem : GuiBehaviour
{
    public AgeControlToggle Toggle;
    public AgePrimitiveImage Icon;
    public AgeTransform LabelGroup;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel ParameterLabel;
    public AgeTooltip Tooltip;

    private StaticString tooltipClass;

    public GuiHackingOperationOutcome GuiOutcome { get; private set; }

    private int Index { get; set; }

    private GameObject Client { get; set; }

    public void Bind(GuiHackingOperationOutcome guiOutcome, int index, int outcomeCount, GameObject client)
    {
        this.GuiOutcome = guiOutcome;
        Gui.AssertNotNull(this.GuiOutcome);
        this.Index = index;
        this.Client = client;

        bool isValid;
        bool isBlockedByHappiness;
        this.GuiOutcome.CheckOutcomeStatus(out isValid, out isBlockedByHappiness, false);
        // Only isValid decides whether the item is enabled.
        this.AgeTransform.Enable = isValid;

        this.Icon.Image = this.GuiOutcome.GetImage(Gui.ImageSize.Medium);
        this.TitleLabel.Text = Gui.Localize(this.GuiOutcome.Title);
        this.RefreshParameter();
        this.Tooltip.Target = this.GuiOutcome;
        this.Tooltip.Context = this.GuiOutcome.HackingOperation.GetColonyOnTargetNode();
        // Depends on RefreshParameter having just decided ParameterLabel.Visible; the selection
        // hint appears only when a parameter label is shown.
        this.Tooltip.Content = ((!this.ParameterLabel.Visible) ? string.Empty : Gui.Localize("%HackingOperationOutcomeItemSelectParameterDescription"));
        this.Toggle.State = false;
    }

    /// <summary>
    /// Staggers every modifier's start delay by position. For example, a default delay of 0.2,
    /// index 3 and an interval of 0.1 give 0.2 + 0.3 = 0.5.
    /// </summary>
    public void SetupModifier(AgeModifierSet modifierSet, int index, float defaultDelay, float delayInterval)
    {
        for (int i = 0; i < modifierSet.ModifierItems.Length; i++)
        {
            AgeModifierItem ageModifierItem = modifierSet.ModifierItems[i];
            ageModifierItem.StartDelay = defaultDelay + (float)index * delayInterval;
        }
    }

    public void Refresh(bool showLabel, bool instant)
    {
        this.RefreshParameter();
    }

    private void RefreshParameter()
    {
        float titleWidth = this.TitleLabel.ComputeTextWidth(this.TitleLabel.Text, true);
        float parameterWidth = 0f;
        // The parameter label is shown only when a parameter is selected and the outcome is valid.
        this.ParameterLabel.Visible = (!StaticString.IsNullOrEmpty(this.GuiOutcome.SelectedParameter) && this.GuiOutcome.IsValid(null, null));
        if (this.ParameterLabel.Visible)
        {
            // For the "Planet" and "ColonizedPlanet" classes the selected parameter holds GUID
            // text; for any other class it is localized as a title.
            if (this.GuiOutcome.ParameterTooltipClass == "Planet")
            {
                StarSystemNode starSystemNode = this.GuiOutcome.HackingOperation.TargetNode as StarSystemNode;
                Gui.AssertNotNull(starSystemNode);
                GameEntityGUID planetGuid = default(GameEntityGUID);
                // A planet parameter is resolved inside the operation's target star system node.
                planetGuid = planetGuid.ConvertFromString((string)this.GuiOutcome.SelectedParameter);
                Planet planetByGUID = starSystemNode.GetPlanetByGUID(planetGuid);
                Gui.AssertNotNull(planetByGUID);
                this.ParameterLabel.Text = planetByGUID.LocalizedName;
            }
            else if (this.GuiOutcome.ParameterTooltipClass == "ColonizedPlanet")
            {
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                Gui.AssertNotNull(service);
                GameEntityGUID colonizedPlanetGuid = default(GameEntityGUID);
                colonizedPlanetGuid = colonizedPlanetGuid.ConvertFromString((string)this.GuiOutcome.SelectedParameter);
                ColonizedPlanet colonizedPlanet;
                // If the lookup fails, an error is logged and the label keeps its previous text,
                // which is still measured below.
                if (service.TryGetValue<ColonizedPlanet>(colonizedPlanetGuid, out colonizedPlanet))
                {
                    GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(colonizedPlanet.Empire);
                    Gui.AssertNotNull(guiEmpire);
                    this.ParameterLabel.Text = GuiEmpire.Colorize(guiEmpire.Empire, guiEmpire.GetSymbolString(Gui.PlayerEmpire, true)) + " " + colonizedPlanet.LocalizedName;
                }
                else
                {
                    Gui.LogError("Could not retrieve ColonizedPlanet#{0}", new object[]
                    {
                        colonizedPlanetGuid
                    });
                }
            }
            else
            {
                this.ParameterLabel.Text = Gui.GetLocalizedTitle(this.GuiOutcome.SelectedParameter, false);
            }
            parameterWidth = this.ParameterLabel.ComputeTextWidth(this.ParameterLabel.Text, true);
        }
        float labelGroupWidth = Mathf.Max(new float[]
        {
            titleWidth,
            parameterWidth
        });
        AgeModifierItem modifierItem = this.LabelGroup.AgeFirstModifierSet.GetModifierItem("AgeTransform", "Width");
        // The width modifier's value 1 is given in unscaled units, while LabelGroup.Width takes
        // pixels. For example, 300 pixels at an upscale factor of 1.5 becomes 200.
        modifierItem.SetValue(1, labelGroupWidth / AgeUtils.CurrentUpscaleFactor());
        this.LabelGroup.Width = labelGroupWidth;
        this.LabelGroup.ArrangeChildren(false);
        // The toggle spans from its left edge to the right end of the label group.
        this.Toggle.AgeTransform.Width = this.LabelGroup.X + labelGroupWidth;
    }

    private void OnToggleCb(GameObject obj)
    {
        // A click never turns the toggle off; it only reports the index to the client.
        if (!this.Toggle.State)
        {
            this.Toggle.State = true;
        }
        if (this.Client != null)
        {
            this.Client.SendMessage("OnToggleOutcome", this.Index);
        }
    }
}
