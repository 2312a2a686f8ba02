// Stand-in for the AI module's message that switches an empire between AI and player control.
namespace Cyrotor.AI.Common.IO.Messages
{
	public class ChangePlayerStateMessage : Message
	{
		public ChangePlayerStateMessage(int empireIndex, bool isPlayer)
		{
			this.EmpireIndex = empireIndex;
			this.IsPlayer = isPlayer;
		}

		public int EmpireIndex { get; private set; }

		public bool IsPlayer { get; private set; }
	}
}
