/*
 * Defines the over-time movement action for a Probe. Its delays and durations are loaded from XML
 * and scaled by the static Probe.SpeedMultiplier. BuildEntityActionContext turns a target position
 * and a discover flag into an EntityActionContext_GalaxyPosition, and BuildEntityAction pairs that
 * context with the probe to make a MoveToProbeAction. PostDeserialization logs an error when
 * DurationInSeconds is not positive.
 */
using System.Xml.Serialization;
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Localization;

using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Simulation;


[XmlRoot("MoveToProbeAction")]
[XmlType("MoveToProbeAction")]
public class MoveToProbeActionDefinition : EntityActionDefinition
{
		#region Variables

		/// <summary>
		/// Cached session service, filled on the first read of SessionService.
		/// </summary>
		private Cyrotor.Unity.Session.ISessionService sessionService;

		#endregion



		#region Properties

		[XmlAttribute]
		public float DepartureDelayInSeconds { get; private set; }

		public float DepartureDelayInSecondsWithModifier
		{
				get
				{
						// Example: a 1 second delay at multiplier 2 gives 0.5 seconds. A
						// multiplier of zero or below returns the unscaled delay.
						if (ProbeSpeedMultiplier > 0.0f)
								return DepartureDelayInSeconds / ProbeSpeedMultiplier;

						return DepartureDelayInSeconds;
				}
		}

		[XmlAttribute]
		public float TurnBeginEstimatedDurationInSeconds { get; private set; }

		/// <summary>
		/// Assuming a Multiplier of 1. Time in seconds to move the fleet by one real move.
		/// </summary>
		[XmlAttribute]
		public float DurationInSeconds { get; private set; }

		/// <summary>
		/// Time in seconds to get the Probe to its destination.
		/// </summary>
		public float DurationInSecondsWithModifier
		{
				get
				{
						// Example: 4 seconds at multiplier 2 gives 2 seconds of travel.
						return DurationInSeconds / ProbeSpeedMultiplier;
				}
		}



		public override bool ActionOverTime
		{
				get { return true; }
		}

		public override bool IsAbleToFindAvailableContexts
		{
				get { return false; }
		}

		public override bool IsContextNeeded
		{
				get { return true; }
		}

		private float ProbeSpeedMultiplier
		{
				get { return Probe.SpeedMultiplier; }
		}

		private Cyrotor.Unity.Session.ISessionService SessionService
		{
				get
				{
						// The service is looked up once and then reused. If the lookup returns
						// null, the next access tries again.
						if (this.sessionService == null)
								this.sessionService = Services.GetService<Cyrotor.Unity.Session.ISessionService>();
						return this.sessionService;
				}
		}

		#endregion

		public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
		{

				if (!(initiator is Probe))
				{
						Game.LogError("The EntityAction could not be created because the initiator is not a Probe", new object[0]);
						return null;
				}

				EntityActionContext_GalaxyPosition contextVector = context as EntityActionContext_GalaxyPosition;

				if (contextVector == null)
				{
						Game.LogError("The context must be a EntityActionContext_Vector.", new object[0]);
						return null;
				}

				return new MoveToProbeAction(entityActionID, this, initiator as Probe, contextVector);
		}

		public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
		{
				// Two parameters are needed. A first or second parameter of the wrong type
				// silently becomes GalaxyPosition.Zero or false.
				if (parameters.Length >= 2)
				{
						GalaxyPosition positionTarget = GalaxyPosition.Zero;


						if (parameters[0] is GalaxyPosition)
								positionTarget = (GalaxyPosition)parameters[0];

						bool discover = false;

						if (parameters[1] is bool)
								discover = (bool)parameters[1];


						return new EntityActionContext_GalaxyPosition(positionTarget, discover);
				}

				Game.LogWarning("The given parameters did not allow the function to build the requested context.");
				return null;
		}

		public override void PostDeserialization()
		{
				base.PostDeserialization();
				// This only logs an error; loading continues with the invalid duration.
				if (this.DurationInSeconds <= 0.0f)
				{
						Data.LogError("Invalid DurationInSeconds for {0}. Must be > 0", new object[] { Name });
				}
		}
}
