using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Service holding the ownership status of each constellation.
/// </summary>
public interface IConstellationStatusManagementService : IService
{
	IEnumerable<IConstellationOwnershipStatus> ConstellationStatuses { get; }
}
