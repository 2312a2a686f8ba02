/*
 * Base class for the actions empires take toward the pirates. It builds on EmpireAction and finds
 * the pirate empire through the pirates management service.
 */
using Cyrotor.Unity.Framework;

/// <summary>
/// An action an empire takes towards the pirate empire of the game.
/// </summary>
public abstract class PirateDiplomaticAction : EmpireAction
{
	protected PirateDiplomaticAction(ulong entityActionID, PirateDiplomaticActionDefinition definition, Empire empire) : base(entityActionID, definition, empire, null)
	{
	}

	protected PirateDiplomaticAction(ulong entityActionID, PirateDiplomaticActionDefinition definition, Empire empire, EntityActionContext context) : base(entityActionID, definition, empire, context)
	{
	}

	protected PirateDiplomaticAction()
	{
	}

	public PirateEmpire PirateEmpire
	{
		get
		{
			// The service is looked up on each read, so the result is null while no such service
			// is registered.
			IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
			return (piratesManagementService != null) ? piratesManagementService.PirateEmpire : null;
		}
	}
}
