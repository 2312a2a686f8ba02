/*
 * Adds a timed feedback window to a fleet action. On the server, departure is set to the current
 * game time plus the feedback delay, and arrival to departure plus the feedback duration. Both
 * times are sent to clients through the binary stream. For example, at time 10 with delay 2 and
 * duration 3, departure is 12 and arrival is 15. With a post-feedback delay of 1, ServerUpdate
 * asks for termination once time reaches 16. ServerEndTurn also asks for termination if the action
 * is still in its Main state.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using Cyrotor.Unity.Game;

public abstract class FleetActionWithFeedback : FleetAction, ISerializable
{
	public FleetActionWithFeedback(ulong entityActionID, FleetActionWithFeedbackDefinition definition, Fleet initiator, EntityActionContext context) : base(entityActionID, definition, initiator, context)
	{
	}

	protected FleetActionWithFeedback()
	{
	}

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public double EstimatedTimeOfArrival { get; private set; }

	public double EstimatedTimeOfDeparture { get; private set; }

	protected FleetActionWithFeedbackDefinition NewFleetActionWithFeedbackDefinition
	{
		get
		{
			return base.Definition as FleetActionWithFeedbackDefinition;
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The times are not saved as elements, so a loaded action restarts from the current time
		// and ends once the post-feedback delay has passed after loading.
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			this.EstimatedTimeOfDeparture = Game.Time;
			this.EstimatedTimeOfArrival = Game.Time;
		}
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.EstimatedTimeOfDeparture = reader.ReadDouble();
		this.EstimatedTimeOfArrival = reader.ReadDouble();
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.EstimatedTimeOfDeparture);
		writer.Write(this.EstimatedTimeOfArrival);
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		this.EstimatedTimeOfDeparture = Game.Time + this.NewFleetActionWithFeedbackDefinition.FeedbackDelayWithModifier;
		this.EstimatedTimeOfArrival = this.EstimatedTimeOfDeparture + this.NewFleetActionWithFeedbackDefinition.FeedbackDurationWithModifier;
		Game.Log("fleet action with feedback {0} started : ETA {1}", new object[]
		{
			this.Id,
			this.EstimatedTimeOfArrival
		});
		return true;
	}

	public override void ServerEndTurn()
	{
		base.ServerEndTurn();
		if (base.State == EntityActionState.Main)
		{
			// Ending the turn cuts the feedback short. The action is marked as waiting, and the
			// termination order is posted through the empire's server controller.
			base.SetAsWaitingForTerminationSignal();
			OrderTerminateEntityAction order = new OrderTerminateEntityAction(this.FleetEmpireIndex, this.Id);
			this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
		}
	}

	public override void ServerUpdate(PlayerController playerController)
	{
		base.ServerUpdate(playerController);
		// This compares against arrival plus the post-feedback delay, not arrival alone. The
		// termination order goes through the controller passed to this update.
		if (Game.Time >= this.EstimatedTimeOfArrival + this.NewFleetActionWithFeedbackDefinition.DelayAfterFeedbackWithModifier)
		{
			Game.Log("fleet action with feedback {0} finished : ETA {1}, Game.Time {2}, true ETA {3}", new object[]
			{
				this.Id,
				this.EstimatedTimeOfArrival,
				Game.Time,
				this.EstimatedTimeOfArrival + this.NewFleetActionWithFeedbackDefinition.DelayAfterFeedbackWithModifier
			});
			base.SetAsWaitingForTerminationSignal();
			OrderTerminateEntityAction order = new OrderTerminateEntityAction(this.FleetEmpireIndex, this.Id);
			playerController.PostOrder(order);
		}
	}
}
