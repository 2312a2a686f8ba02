/*
 * A diplomatic action that, once the base server setup succeeds, asks the quest management service
 * to handle a minor-faction quest request from the initiating empire toward the minor empire in
 * its context, then reports success. If base setup fails, no request is made and the action fails.
 */
using Cyrotor.Unity.Framework;

public class AskForMinorQuestEmpireAction : EmpireDiplomaticAction
{
	protected AskForMinorQuestEmpireActionDefinition AskForMinorQuestEmpireActionDefinition
	{
		get
		{
			return this.Definition as AskForMinorQuestEmpireActionDefinition;
		}
	}

	public AskForMinorQuestEmpireAction(ulong entityActionID, AskForMinorQuestEmpireActionDefinition definition, Empire initiator, EntityActionContext_EmpireWithRelation context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	protected AskForMinorQuestEmpireAction()
		: base()
	{
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		IQuestManagementService service = Services.GetService<IQuestManagementService>();
		Game.AssertNotNull(service);
		service.HandleMinorFactionQuestRequest(this.Empire, this.Context_Empire.MinorEmpire, false);
		return true;
	}
}
