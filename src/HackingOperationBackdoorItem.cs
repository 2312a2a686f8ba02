/*
 * Displays a hacking backdoor marker. The marker is hidden when the backdoor is not visible to the
 * player empire. Otherwise it is tinted, its tooltip is bound to the backdoor and its owning
 * empire, and while a destruction countdown runs the tooltip says whether the player's own
 * programs or another empire is destroying it.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class HackingOperationBackdoorItem : GuiBehaviour
{
  public AgePrimitiveImage Icon;
  private GuiHackingOperationBackdoor guiOperationBackdoor;

  public void Bind(GuiHackingOperationBackdoor guiOperationBackdoor)
  {
    if (!guiOperationBackdoor.IsVisible((Empire) Gui.PlayerEmpire))
    {
      this.AgeTransform.Visible = false;
    }
    else
    {
      this.AgeTransform.Visible = true;
      this.guiOperationBackdoor = guiOperationBackdoor;
      Gui.AssertNotNull((object) this.guiOperationBackdoor.OperationBackdoor);
      this.Icon.TintColor = this.guiOperationBackdoor.Color;
      this.AgeTransform.AgeTooltip.Target = (object) this.guiOperationBackdoor;
      this.AgeTransform.AgeTooltip.Context = (object) this.guiOperationBackdoor.OperationBackdoor.Empire;
      if (guiOperationBackdoor.OperationBackdoor.TurnsBeforeDestruction > 0)
      {
        bool fromPlayerEmpire = false;
        GameNode gameNode = guiOperationBackdoor.OperationBackdoor.GameNode;
        // The backdoor counts as destroyed by the player if any DefenseHackingProgram on its node
        // was initiated by the player empire.
        for (int index = 0; index < gameNode.HackingPrograms.Count; ++index)
        {
          DefenseHackingProgram programProduction = gameNode.HackingPrograms[index] as DefenseHackingProgram;
          if (programProduction != null && (object) programProduction.Initiator == (object) Gui.PlayerEmpire)
          {
            fromPlayerEmpire = true;
            break;
          }
        }
        this.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(string.Empty, (string) (fromPlayerEmpire ? FailureFlags.BackdoorIsBeingDestroyedByYourPrograms : FailureFlags.BackdoorIsBeingDestroyedByOtherEmpire), null, null, null, Gui.Rounding.None);
      }
      else
      {
        // With no countdown running, the tooltip carries only its bound target, with no extra
        // text.
        this.AgeTransform.AgeTooltip.Content = string.Empty;
      }
    }
  }

  public void Unbind()
  {
    // Drops the bound backdoor and releases the tooltip's data so the item can be rebound.
    this.guiOperationBackdoor = (GuiHackingOperationBackdoor) null;
    this.AgeTransform.AgeTooltip.ReleaseData();
  }
}
