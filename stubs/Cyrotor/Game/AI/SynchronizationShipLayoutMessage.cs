// Stand-in for the AI module's request for the slots and fitting modules of one hull and role, as seen by one empire.
namespace Cyrotor.AI.Common.IO.Messages
{
	using Cyrotor.AI.Common.DataStructure;

	public class SynchronizationShipLayoutMessage : GameStateSyncMessage
	{
		public ShipLayoutModuleSnapshot[] AvailableModules { get; set; }

		public ShipLayoutSlotSnapshot[] AvailableSlots { get; set; }

		public int EmpireIndex { get; set; }

		public string ShipHull { get; set; }

		public string ShipRole { get; set; }
	}
}
