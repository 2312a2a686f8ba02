// Stand-in for the framework's Steamworks user interface: with no Steam, no ticket is issued.
namespace Cyrotor.Interop.Steamworks
{
	public class SteamUser
	{
		public uint GetAuthSessionTicket(ref byte[] ticket, uint maximumLength, out uint ticketLength)
		{
			ticketLength = 0u;
			return 0u;
		}

		public void CancelAuthTicket(uint ticketHandle)
		{
		}
	}
}
