/// <summary>
/// Makes the context's major empire the owner of its minor empire, with Slavery ownership, when the
/// action finalizes on the client. Both empires are read from the context before base finalization
/// runs, and the ownership change happens after it.
/// </summary>
public class CreateAllianceEmpireAction : EmpireDiplomaticAction
{
	protected CreateAllianceEmpireActionDefinition AllyMinorEmpireActionDefinition
	{
		get
		{
			return this.Definition as CreateAllianceEmpireActionDefinition;
		}
	}

	public CreateAllianceEmpireAction(ulong entityActionID, CreateAllianceEmpireActionDefinition definition, Empire initiator, EntityActionContext_EmpireWithRelation context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	protected CreateAllianceEmpireAction()
		: base()
	{
	}

	protected override void ClientFinalize()
	{
		MinorEmpire minorEmpire = this.Context_Empire.MinorEmpire;
		MajorEmpire majorEmpire = this.Context_Empire.MajorEmpire;
		base.ClientFinalize();
		minorEmpire.SetOwner(majorEmpire, MinorEmpireOwnershipType.Slavery);
	}
}
