// Stand-in for the AI module's request for the names and type names of the datatable elements under a URI.
namespace Cyrotor.AI.Common.IO.Messages
{
	public class SynchronizationDatatableElementsMessage : GameStateSyncMessage
	{
		public string[] DatatableElementName { get; set; }

		public string[] DatatableElementType { get; set; }

		public string[] Segments { get; set; }

		public string Uri { get; set; }
	}
}
