// Stand-in for the AI module's notification that an empire's player changed execution mode.
namespace Cyrotor.Unity.AI
{
	using System;
	using Cyrotor.AI.Common;

	public class AIPlayerExecutionModeChangedEventArgs : EventArgs
	{
		public AIPlayerExecutionModeChangedEventArgs(int playerEmpireIndex, AIPlayerExecutionMode newExecutionMode)
		{
			this.PlayerEmpireIndex = playerEmpireIndex;
			this.NewExecutionMode = newExecutionMode;
		}

		public AIPlayerExecutionMode NewExecutionMode { get; private set; }

		public int PlayerEmpireIndex { get; private set; }
	}
}
