// Stand-in for the AI module's choice of one contextual diplomatic term effect (which effect, which choice, what value).
namespace Cyrotor.AI.Common.DataStructure
{
	public class ContextualTermDynamicContext
	{
		public string ChoiceName { get; set; }

		public int Index { get; set; }

		public float ResourceAmount { get; set; }

		public string TermValueName { get; set; }
	}
}
