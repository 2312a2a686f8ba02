/*
 * Turns a hacking-status event into a notification tied to a game node and the scan view. Bind
 * copies the event's name, location, instigator and operation endpoints into a nested
 * HackingStatusChange and keeps the operation GUID. A save keeps only node positions and the
 * instigator's empire index, so Load must run after reading to turn them back into live objects
 * through the game's empire list and the positioning service. Title, description and icon are all
 * keyed by Change.Name, so Change must be set by Bind or by a read before they are asked for.
 * Activating the notification opens the scan view and shows the location.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

/// <summary>
/// Version 2 adds HackingOperationGUID, and SerializeElements reads it only at that version, so
/// saves at version 1 load without it.
/// </summary>
[SerializationVersion(2)]
public class NotificationHackingStatusChanged : NotificationOnGameNode, IScanNotification
{
	/// <summary>
	/// The public references are live objects that are not written out; the private position and
	/// index fields are their saved form, and Load rebuilds the references from them.
	/// </summary>
	public class HackingStatusChange : ISerializable
	{
		public StaticString Name;

		public GameNode Location;

		public Empire Instigator;

		public GameNode OperationStartNode;

		public GameNode OperationTargetNode;

		private NodePosition locationNodePosition;

		private NodePosition startNodePosition;

		private NodePosition targetNodePosition;

		private int instigatorIndex;

		public HackingStatusChange(EventHackingStatusChanged eventHackingStatusChanged)
		{
			// The key comes from the event's type name with each "Event" replaced by
			// "Notification": EventHackingStatusChanged gives NotificationHackingStatusChanged,
			// which then serves as the localization and texture key.
			Name = eventHackingStatusChanged.GetType().ToString().Replace("Event", "Notification");
			Location = eventHackingStatusChanged.GameNode;
			locationNodePosition = Location.NodePosition;
			// A step of an operation is instigated by the empire that runs it.
			Instigator = (eventHackingStatusChanged.Instigator ?? eventHackingStatusChanged.Empire) as Empire;
			// The instigator must resolve to an Empire here, since its Index is read at once and a
			// null would throw.
			instigatorIndex = Instigator.Index;
			OperationStartNode = eventHackingStatusChanged.StartNode;
			// A missing start or target node is stored as NodePosition.Invalid, which Load checks
			// so the node is not looked up.
			startNodePosition = ((OperationStartNode != null) ? OperationStartNode.NodePosition : NodePosition.Invalid);
			OperationTargetNode = eventHackingStatusChanged.TargetNode;
			targetNodePosition = ((OperationTargetNode != null) ? OperationTargetNode.NodePosition : NodePosition.Invalid);
		}

		private HackingStatusChange()
		{
		}

		/// <summary>
		/// Must follow a read of the attributes. Location is always looked up, but the start and
		/// target nodes only when their saved position is valid, so a missing endpoint stays null.
		/// </summary>
		public void Load(Game game, IPositioningService positioningService)
		{
			Instigator = game.Empires[instigatorIndex];
			Location = positioningService.GetGameNode(locationNodePosition);
			if (startNodePosition.IsValid)
			{
				OperationStartNode = positioningService.GetGameNode(startNodePosition);
			}
			if (targetNodePosition.IsValid)
			{
				OperationTargetNode = positioningService.GetGameNode(targetNodePosition);
			}
		}

		/// <summary>
		/// Each call both writes and reads: the result is assigned back, so one method serves
		/// saving and loading. Name is stored under the key "TitleLocalizationKey".
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			Name = serializer.SerializeAttribute("TitleLocalizationKey", Name);
			instigatorIndex = serializer.SerializeAttribute("InstigatorIndex", instigatorIndex);
			locationNodePosition = serializer.SerializeAttribute("LocationNodePosition", locationNodePosition);
			startNodePosition = serializer.SerializeAttribute("StartNodePosition", startNodePosition);
			targetNodePosition = serializer.SerializeAttribute("TargetNodePosition", targetNodePosition);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}

	public HackingStatusChange Change
	{
		get;
		private set;
	}

	public GameEntityGUID HackingOperationGUID
	{
		get;
		private set;
	}

	public NotificationHackingStatusChanged()
	{
	}

	/// <summary>
	/// A false result rejects the event: the base bind failed, the event has another type (which is
	/// logged), or the event is marked hidden.
	/// </summary>
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventHackingStatusChanged eventHackingStatusChanged = gameEvent as EventHackingStatusChanged;
		if (eventHackingStatusChanged == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		if (eventHackingStatusChanged.Hidden)
		{
			return false;
		}
		Change = new HackingStatusChange(eventHackingStatusChanged);
		HackingOperationGUID = eventHackingStatusChanged.HackingOperationGUID;
		return true;
	}

	/// <summary>
	/// Returns true for any event, whatever its type or content.
	/// </summary>
	public bool IsRelated(GameEvent gameEvent)
	{
		return true;
	}

	/// <summary>
	/// Fails when the base load fails or no Change was bound or read; otherwise it resolves
	/// Change's saved positions and empire index into live objects.
	/// </summary>
	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game game = Gui.Game;
		Gui.AssertNotNull(game);
		IPositioningService service = Services.GetService<IPositioningService>();
		Gui.AssertNotNull(service);
		if (Change == null)
		{
			return false;
		}
		Change.Load(game, service);
		return true;
	}

	/// <summary>
	/// Fills the title template keyed by Change.Name with the location's localized name, so Change
	/// and its Location must already be resolved.
	/// </summary>
	public override string GetTitle()
	{
		return Gui.Localize(Gui.GetTitle(Change.Name), Change.Location.LocalizedName);
	}

	public override string GetDescription()
	{
		return Gui.Localize(Gui.GetDescription(Change.Name), Change.Location.LocalizedName);
	}

	public override Texture2D GetIcon(StaticString imageSize)
	{
		return Gui.GetTexture(Change.Name, imageSize);
	}

	/// <summary>
	/// ToggleScanView flips the current state, so it is called only when the scan view is not
	/// already shown; the location is then shown when there is one.
	/// </summary>
	public virtual void OnActivate()
	{
		if (!Gui.GuiGameWindowService.IsInScanView)
		{
			Gui.GuiGameWindowService.ToggleScanView();
		}
		if (HasLocation)
		{
			ShowLocation();
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The version number decides which elements the save holds: Change from version 1 on, the
		// operation GUID from version 2 on.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1)
		{
			Change = serializer.SerializeElement("Change", Change);
		}
		if (versionNumber >= 2)
		{
			HackingOperationGUID = serializer.SerializeElement("HackingOperationGUID", HackingOperationGUID);
		}
	}
}
