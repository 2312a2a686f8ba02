/*
 * Implements a system-targeting hacking outcome that, on the server, makes the empire owning the
 * colony on the target node trigger a rebellion through its senate. Its description is a fixed
 * localized, highlighted string.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class HackingOperationOutcomeEmpireRebellionDefinition : HackingOperationOutcomeSystemDefinition
{
	private static readonly StaticString EffectDescription = "%HackingOperationOutcomeEmpireRebellionEffectDescription";

	public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
	{
		base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
		ColonizedStarSystem colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
		Game.AssertNotNull(colonyOnTargetNode);
		DepartmentOfDomesticAffairs agency = colonyOnTargetNode.Empire.GetAgency<DepartmentOfDomesticAffairs>();
		Game.AssertNotNull(agency);
		// The rebellion is raised in the colony owner's senate, not the hacker's, after the base
		// effects have run.
		agency.Senate.ServerTriggerRebellion();
	}

	public override string GetDescription(HackingOperation hackingOperation)
	{
		string text = Gui.HighlightText(Gui.Localize(EffectDescription));
		return text;
	}
}
