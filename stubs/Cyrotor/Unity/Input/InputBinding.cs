// Stand-in for the Cyrotor framework: the shortcuts bound to one input action.
namespace Cyrotor.Unity.Input
{
	public class InputBinding
	{
		public InputBinding(StaticString inputAction, KeyCombination primaryKeyCombination, KeyCombination secondaryKeyCombination)
		{
			this.InputAction = inputAction;
			this.PrimaryKeyCombination = primaryKeyCombination ?? KeyCombination.None;
			this.SecondaryKeyCombination = secondaryKeyCombination ?? KeyCombination.None;
		}

		public StaticString InputAction { get; private set; }

		public KeyCombination PrimaryKeyCombination { get; set; }

		public KeyCombination SecondaryKeyCombination { get; set; }
	}
}
