/*
 * Base class for containers in encounter play screens. Bind records the window, the 3D screen,
 * both encounter groups, the mirroring and setup flags and the tutorial prefix, and picks a play
 * definition. OnShow, OnHide and Refresh are empty hooks for subclasses.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class EncounterPlayContainer : GuiBehaviour
{
    public GuiWindow Client { get; private set; }
    public EncounterPlayScreen3D EncounterPlayScreen3D { get; set; }
    public EncounterGroup EncounterGroup { get; set; }
    public EncounterGroup OpposingEncounterGroup { get; set; }
    public bool UseSetup { get; private set; }
    public bool Mirrored { get; private set; }
    public EncounterPlayDefinition PlayDefinition { get; set; }
    public string TutorialKeyPrefix { get; private set; }

    public virtual void Bind(GuiWindow client, EncounterPlayScreen3D encounterPlayScreen3D, EncounterGroup encounterGroup, EncounterGroup opposingEncounterGroup, bool mirrored, bool useSetup, EncounterPlayDefinition customPlayDefinition = null, string tutorialKeyPrefix = null)
    {
        this.Client = client;
        this.EncounterPlayScreen3D = encounterPlayScreen3D;
        this.EncounterGroup = encounterGroup;
        this.OpposingEncounterGroup = opposingEncounterGroup;
        this.UseSetup = useSetup;
        this.Mirrored = mirrored;
        this.TutorialKeyPrefix = tutorialKeyPrefix;
        this.PlayDefinition = customPlayDefinition;
        // Without a custom definition, setup mode takes the play definition of the group's setup;
        // otherwise it takes the group's current one.
        if (this.PlayDefinition == null)
            this.PlayDefinition = this.UseSetup ? this.EncounterGroup.Setup.PlayDefinition : this.EncounterGroup.PlayDefinition;
    }

    public virtual void OnShow()
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void Refresh()
    {
    }
}
