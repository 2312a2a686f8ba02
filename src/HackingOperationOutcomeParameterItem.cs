/*
 * Shows one candidate parameter for a hacking outcome: a planet, a colonized planet, a technology
 * or a politics entry. Refresh checks the parameter against the outcome and hides the whole item
 * on a discard failure. Otherwise it fills the title and tooltip, and for both planet kinds also a
 * FIDSI panel and a resource deposit list. It then sizes its height to the content table. Single
 * and double clicks both send "OnParameterClickCb" upward with the stored parameter.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class HackingOperationOutcomeParameterItem : GuiBehaviour
{
    public AgePrimitiveLabel Title;
    public AgeControlToggle Toggle;
    public AgeTransform ContentTable;
    public AgeTransform AdditionalInfosTable;
    public FidsiEnumerator PlanetFIDSIEnumerator;
    public AgeTransform DepositItemsTable;
    public Transform DepositItemPrefab;

    private StaticString parameter;

    /// <summary>
    /// Reused buffer, cleared at the start of each Refresh.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();

    public void Refresh(GuiHackingOperationOutcome guiOutcome, StaticString parameter, StaticString tooltipClass, bool selected)
    {
        // Stored first, so click handlers always report the parameter from the latest Refresh.
        this.parameter = parameter;

        this.failureInfos.Clear();
        // The toggle is disabled when the parameter is invalid, and the collected failures also
        // become the tooltip content.
        this.Toggle.AgeTransform.Enable = guiOutcome.IsValid(parameter, this.failureInfos);
        // On a discard failure the item is hidden and nothing else is updated, so the title,
        // tooltip target and toggle state keep their earlier values.
        if (FailureInfo.ContainsFlag(ConstructionFlags.Discard, this.failureInfos))
        {
            this.AgeTransform.Visible = false;
            return;
        }
        this.AgeTransform.Visible = true;
        this.AgeTransform.AgeTooltip.Class = (string)tooltipClass;
        this.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
        this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(this.failureInfos, Gui.Rounding.None);

        // Hidden by default; only the two planet cases show it.
        this.AdditionalInfosTable.Visible = false;
        GameEntityGUID gameEntityGUID = default(GameEntityGUID);
        // The tooltip class decides how the parameter is read. Any class other than the four
        // handled ones throws NotImplementedException carrying the class name.
        switch ((string)tooltipClass)
        {
            case "Planet":
                {
                    gameEntityGUID = gameEntityGUID.ConvertFromString((string)parameter);
                    StarSystemNode starSystemNode = guiOutcome.HackingOperation.TargetNode as StarSystemNode;
                    Gui.AssertNotNull(starSystemNode);
                    Planet planetByGUID = starSystemNode.GetPlanetByGUID(gameEntityGUID);
                    Gui.AssertNotNull(planetByGUID);
                    this.Title.Text = Gui.Localize("%HackingOperationParameterPlanetFormat", new object[]
                    {
                        planetByGUID.LocalizedName,
                        Gui.GetLocalizedTitle(planetByGUID.Size, false),
                        Gui.GetLocalizedTitle(planetByGUID.Type, false)
                    });
                    GuiPlanet guiPlanet = new GuiPlanet(planetByGUID);
                    this.AgeTransform.AgeTooltip.Target = guiPlanet;
                    this.AdditionalInfosTable.Visible = true;
                    this.PlanetFIDSIEnumerator.LoadPlanet(false, false, null, AgeTooltipAnchorMode.TopRight);
                    this.PlanetFIDSIEnumerator.Refresh(planetByGUID.SimulationObject, 1f);
                    // ReserveChildren runs before RefreshChildrenIList so that a row exists for
                    // each deposit. Tables are then arranged from the inside out, ending with
                    // ContentTable below, so each outer table measures its updated children.
                    this.DepositItemsTable.ReserveChildren(planetByGUID.ResourceDeposits.Count, this.DepositItemPrefab, "ResourceDepositItem");
                    this.DepositItemsTable.RefreshChildrenIList<ResourceDeposit>(planetByGUID.ResourceDeposits, new AgeTransform.RefreshTableItem<ResourceDeposit>(RefreshResourceDepositItem));
                    this.DepositItemsTable.ArrangeChildren(false);
                    this.AdditionalInfosTable.ArrangeChildren(false);
                    break;
                }
            case "ColonizedPlanet":
                {
                    gameEntityGUID = gameEntityGUID.ConvertFromString((string)parameter);
                    IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                    Gui.AssertNotNull(service);
                    ColonizedPlanet colonizedPlanet;
                    // If the colonized planet isn't found, the title and tooltip target keep
                    // earlier values, the extra info stays hidden, and layout still runs.
                    if (!service.TryGetValue<ColonizedPlanet>(gameEntityGUID, out colonizedPlanet))
                    {
                        break;
                    }
                    Planet planet = colonizedPlanet.Planet;
                    Gui.AssertNotNull(planet);
                    GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(colonizedPlanet.Empire);
                    Gui.AssertNotNull(guiEmpire);
                    // Same fields as the planet case, plus the owning empire's colored symbol.
                    this.Title.Text = Gui.Localize("%HackingOperationParameterColonizedPlanetFormat", new object[]
                    {
                        planet.LocalizedName,
                        Gui.GetLocalizedTitle(planet.Size, false),
                        Gui.GetLocalizedTitle(planet.Type, false),
                        GuiEmpire.Colorize(guiEmpire.Empire, guiEmpire.GetSymbolString(Gui.PlayerEmpire, true))
                    });
                    GuiPlanet guiPlanet = new GuiPlanet(planet);
                    this.AgeTransform.AgeTooltip.Target = guiPlanet;
                    this.AdditionalInfosTable.Visible = true;
                    this.PlanetFIDSIEnumerator.LoadPlanet(false, false, null, AgeTooltipAnchorMode.TopRight);
                    this.PlanetFIDSIEnumerator.Refresh(planet.SimulationObject, 1f);
                    this.DepositItemsTable.ReserveChildren(planet.ResourceDeposits.Count, this.DepositItemPrefab, "ResourceDepositItem");
                    this.DepositItemsTable.RefreshChildrenIList<ResourceDeposit>(planet.ResourceDeposits, new AgeTransform.RefreshTableItem<ResourceDeposit>(RefreshResourceDepositItem));
                    this.DepositItemsTable.ArrangeChildren(false);
                    this.AdditionalInfosTable.ArrangeChildren(false);
                    break;
                }
            case "Technology":
                // For technology and politics, the parameter is the name used both for the
                // localized title and for the tooltip wrapper.
                this.Title.Text = Gui.GetLocalizedTitle(parameter, false);
                this.AgeTransform.AgeTooltip.Target = Gui.GuiWrapperProviderService.GetGuiTechnology2(parameter, false);
                break;
            case "Politics":
                this.Title.Text = Gui.GetLocalizedTitle(parameter, false);
                this.AgeTransform.AgeTooltip.Target = Gui.GuiWrapperProviderService.GetGuiPolitics(parameter);
                break;
            default:
                throw new NotImplementedException((string)tooltipClass);
        }
        this.ContentTable.ArrangeChildren(false);
        // The item's height follows the arranged content table.
        this.AgeTransform.Height = this.ContentTable.Height;
        this.Toggle.State = selected;
    }

    private void RefreshResourceDepositItem(AgeTransform tableItem, ResourceDeposit resourceDeposit, int index)
    {
        // Rows without a ResourceDepositItem component are skipped.
        ResourceDepositItem resourceDepositItem = tableItem.GetComponent<ResourceDepositItem>();
        if (resourceDepositItem != null)
        {
            GuiResourceDeposit guiResourceDeposit = new GuiResourceDeposit(resourceDeposit);
            resourceDepositItem.Refresh(guiResourceDeposit);
        }
    }

    private void OnButtonClickCb(GameObject obj = null)
    {
        base.SendMessageUpwards("OnParameterClickCb", this.parameter);
    }

    private void OnButtonDoubleClickCb(GameObject obj = null)
    {
        base.SendMessageUpwards("OnParameterClickCb", this.parameter);
    }
}
