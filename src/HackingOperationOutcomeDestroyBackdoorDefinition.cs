/*
 * Defines a hacking outcome that targets a backdoor. On the server, it posts an order to destroy
 * that backdoor on behalf of the empire that started the operation. Its description is a fixed
 * localized, highlighted string.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class HackingOperationOutcomeDestroyBackdoorDefinition : HackingOperationOutcomeDefinition
{
	private static readonly StaticString EffectDescription = "%HackingOperationOutcomeDestroyBackdoorEffectDescription";

	public override bool CanTargetBackdoors => true;

	public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
	{
		base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);
		// The cast expects the target to be a backdoor, which CanTargetBackdoors allows. Any other
		// target type gives null and trips the assertion.
		HackingOperationBackdoor hackingOperationBackdoor = hackingOperation.Target as HackingOperationBackdoor;
		Game.AssertNotNull(hackingOperationBackdoor);
		// The order carries the hacking empire's index and the backdoor GUID, with RecoverFleet
		// set to false.
		OrderDestroyHackingOperationBackdoor order = new OrderDestroyHackingOperationBackdoor(hackingOperationBackdoor.GUID, hackingOperation.Start.Empire.Index, false) { RecoverFleet = false };
		serverPlayerController.PostOrder(order);
	}

	public override string GetDescription(HackingOperation hackingOperation)
	{
		string text = Gui.HighlightText(Gui.Localize(EffectDescription));
		return text;
	}
}
