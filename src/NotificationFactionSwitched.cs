/*
 * Announces, in the faction-switched window, that the local player's faction switched. Its text
 * and images come from a faction-specific GUI element whose name joins the base element name with
 * the player's affinity mapping name. That element is looked up once and cached. Bind also builds
 * a GUI wrapper for the player's major population. The getter recomputes it on demand while it is
 * still null, since this class serializes neither field.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class NotificationFactionSwitched : GuiNotification
{
    private GuiPopulation majorGuiPopulation;

    /// <summary>
    /// Cache for the faction-specific element that replaces the base one for every text and texture
    /// here.
    /// </summary>
    private ExtendedGuiElement specialGuiElement;

    #region Constructors

    public NotificationFactionSwitched()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<FactionSwitchedNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    #endregion

    #region GuiNotification implementation

    public override ExtendedGuiElement GuiElement
    {
        get
        {
            if (specialGuiElement == null)
            {
                // For base name N and mapping name M the name looked up is N_M. A non-null result
                // is kept, and a null one is looked up again on the next read.
                specialGuiElement = Gui.GetExtendedGuiElement(this.guiElement.Name + "_" + Gui.PlayerEmpire.Faction.AffinityMapping.Name);
            }
            return specialGuiElement;
        }
    }

    public GuiPopulation MajorGuiPopulation
    {
        get
        {
            if (this.majorGuiPopulation == null)
            {
                this.majorGuiPopulation = this.GetMajorGuiPopulation();
            }
            return this.majorGuiPopulation;
        }
        private set
        {
            this.majorGuiPopulation = value;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventFactionSwitched factionSwitchedEvent = gameEvent as EventFactionSwitched;
        
        if (factionSwitchedEvent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }
        else
        {
            // Reads the player's empire at bind time and takes nothing from the event itself.
            this.MajorGuiPopulation = this.GetMajorGuiPopulation();

            return true;
        }
    }

    public override string GetTitle()
    {
        return Gui.GetTitle(this.GuiElement.Name);
    }

    public override string GetDescription()
    {
        return Gui.GetDescription(this.GuiElement.Name);
    }

    public override Texture2D GetIcon(StaticString imageSize)
    {
        return Gui.GetTexture(this.GuiElement, imageSize, null);
    }

    public override Texture2D GetImage()
    {
        return Gui.GetTexture(this.GuiElement, Gui.ImageSize.Large);
    }

    private GuiPopulation GetMajorGuiPopulation()
    {
        DepartmentOfTheInterior agency = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
        // Returns a wrapper for the first population flagged as major, in the dictionary's
        // enumeration order, with each value cast to PopulationEmpire.
        foreach (KeyValuePair<StaticString, Population> keyValuePair in agency.PopulationsByAffinity)
        {
            PopulationEmpire populationEmpire = keyValuePair.Value as PopulationEmpire;
            if (populationEmpire.IsMajorPopulation)
            {
                return new GuiPopulation(populationEmpire, populationEmpire, Gui.PlayerEmpire);
            }
        }
        // Null when no population is major, and the getter then retries on every read.
        return null;
    }
    #endregion
}
