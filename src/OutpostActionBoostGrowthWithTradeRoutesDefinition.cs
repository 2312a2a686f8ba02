/*
 * Outpost action variant that reads a GrowthMultiplier from XML and builds an
 * OutpostActionBoostGrowthWithTradeRoutes for a colonized star system initiator. Validation, costs
 * and descriptors are inherited from OutpostActionDefinition.
 */
using System.Xml.Serialization;
using System;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

using Cyrotor.Unity.Steam;

[XmlRoot("OutpostActionBoostGrowthWithTradeRoutesDefinition")]
[XmlType("OutpostActionBoostGrowthWithTradeRoutesDefinition")]
public class OutpostActionBoostGrowthWithTradeRoutesDefinition : OutpostActionDefinition
{
		#region Properties
		[XmlAttribute(AttributeName = "GrowthMultiplier", Type = typeof(float))]
		public float GrowthMultiplier { get; set; }
		#endregion
		#region Entity Action
		public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
		{
				if (!(initiator is ColonizedStarSystem))
				{
						Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem", new object[] { });
						return null;
				}

				// The context is passed as null, matching the base outpost definition, which uses
				// no context.
				EntityAction outpostAction = new OutpostActionBoostGrowthWithTradeRoutes(entityActionID, this, (ColonizedStarSystem)initiator, null);
				return outpostAction;
		}
		#endregion
}
