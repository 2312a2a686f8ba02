// Stand-in for the AI module's REST request: the URI segments asked for and the JSON answer to read back.
namespace Cyrotor.AI.Common.IO.Messages
{
	using System.IO;

	public class RestRequestMessage : GameStateSyncMessage
	{
		public TextReader ContentStream { get; set; }

		public string[] Segments { get; set; }

		public string Uri { get; set; }
	}
}
