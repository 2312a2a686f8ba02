/*
 * Contract for looking up, creating, updating and destroying coordination requests by
 * GameEntityGUID. A creation takes the empire, request type, galaxy position, message and a notify
 * flag. An update only touches the position and message. A show toggle can be read, set or changed
 * through SetRequestToggle.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface ICoordinationRequestRepositoryService : IService
{
	CoordinationRequest GetCoordinationRequest(GameEntityGUID coordinationRequestGUID);

	CoordinationRequest CreateCoordinationRequest(GameEntityGUID coordinationRequestGUID, Empire empire, CoordinationRequest.CoordinationRequestType requestType, GalaxyPosition galaxyPosition, string message, bool notify);

	void UpdateCoordinationRequest(CoordinationRequest coordinationRequest, GalaxyPosition galaxyPosition, string message);

	void DestroyCoordinationRequest(CoordinationRequest coordinationRequest);

	/// <summary>
	/// Whether the player shows the coordination requests; changing it raises OnShowRequestToggleChange.
	/// </summary>
	bool ShowRequestToggle { get; set; }

	/// <summary>
	/// Sets the toggle through a method, next to the ShowRequestToggle property setter.
	/// </summary>
	void SetRequestToggle(bool showRequests);

	event System.EventHandler OnShowRequestToggleChange;
}
