/*
 * Defense program that places a hacking viewer on activation and removes it on client finalize. On
 * activation, only the hosting session posts an order to place a viewer at the target star
 * system's node. The order carries the initiator's index and this program's GUID. ViewerGUID is
 * kept in the serialized attributes, and ClientFinalize uses it to find and remove the viewer.
 */
#region Using declarations


using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Event;
using Cyrotor.Serialization;

#endregion

public class PlaceViewerDefenseHackingProgram : DefenseHackingProgram
{
	#region Constructors
	public PlaceViewerDefenseHackingProgram(GameEntityGUID guid, HackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
		: base(guid, definition, initiator, target, context)
	{
	}

	protected PlaceViewerDefenseHackingProgram()
		: base()
	{
	}
	#endregion


	#region Properties
	public GameEntityGUID ViewerGUID { get; set; }
	#endregion


	#region Methods
	public override void Activate()
	{
		base.Activate();

		ISessionService sessionService = Services.GetService<ISessionService>();
		Game.AssertNotNull(sessionService);
		Game.AssertNotNull(sessionService.Session);
		
		ColonizedStarSystem target = this.Target as ColonizedStarSystem;
		Game.AssertNotNull(target);

		// Non-hosting sessions post nothing.
		if (sessionService.Session.IsHosting)
		{
			OrderPlaceHackingViewer orderPlaceHackingViewer = new OrderPlaceHackingViewer(this.Initiator.EmpireIndex, target.NodePosition, this.GUID);
			this.Initiator.PlayerControllers.Server.PostOrder(orderPlaceHackingViewer);
		}
	}

	public override void ClientFinalize()
	{
		// An invalid GUID means there is no viewer to remove.
		if (this.ViewerGUID.IsValid)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepositoryService);
			HackingViewer viewer;
			// A failed lookup logs the error and returns before base.ClientFinalize runs.
			if (gameEntityRepositoryService.TryGetValue(this.ViewerGUID, out viewer) == false)
			{
				Game.LogError("Could not retrieve HackingViewer#{0}", this.ViewerGUID);
				return;
			}

			this.HackingService.RemoveHackingViewer(viewer);
		}

		base.ClientFinalize();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		// The value returned by the serializer is written back to ViewerGUID.
		this.ViewerGUID = serializer.SerializeAttribute<GameEntityGUID>("ViewerGUID", this.ViewerGUID);
	}
	#endregion
}
