// Stand-in for the AI module's request for the GUIDs and type names of the objects under a URI.
namespace Cyrotor.AI.Common.IO.Messages
{
	using System.Collections.Generic;

	public class SynchronizationTypeByGuidMessage : GameStateSyncMessage
	{
		public List<ulong> GameEntityGuid { get; set; }

		public List<string> GameEntityType { get; set; }

		public string[] Segments { get; set; }

		public string Uri { get; set; }
	}
}
