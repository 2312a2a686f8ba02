// Stand-in for the Cyrotor framework: one seat of a lobby (who sits there, their faction and colour).
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Session
{
	public class LobbySlot
	{
		public LobbySlot(int index)
		{
			this.Index = index;
		}

		public int Index { get; private set; }

		public SteamID SteamIDMember { get; set; }

		public string Username { get; set; }

		public bool IsHuman { get; set; }

		public bool IsEliminated { get; set; }

		public StaticString FactionName { get; set; }

		public string PopulationDescription { get; set; }

		public int ColorIndex { get; set; }

		public double OvertimeGameTimer { get; set; }

		/// <summary>
		/// The name of the user in the slots of the provider (a session or slot controller); null when no slot holds that user.
		/// </summary>
		public static string FindUsername(object slotProvider, SteamID steamIDUser)
		{
			ILobbySlotProvider provider = slotProvider as ILobbySlotProvider;
			if (provider == null)
			{
				return null;
			}

			foreach (LobbySlot slot in provider)
			{
				if (slot != null && object.Equals(slot.SteamIDMember, steamIDUser))
				{
					return slot.Username;
				}
			}

			return null;
		}
	}
}
