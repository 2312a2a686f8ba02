// Stand-in for the framework's tooltip controller: the default tooltip class and the placement of a tooltip window against its anchor.
namespace Cyrotor.Unity.Gui
{
	using UnityEngine;

	public class GuiTooltipController : MonoBehaviour
	{
		public static readonly StaticString DefaultTooltipClass = new StaticString("Simple");

		// Places the window below the anchor, or above it when it would leave the screen; then keeps it inside the screen.
		public static void ComputeWindowPosition(AgeTransform window, AgeTooltipAnchorMode anchorMode, Rect anchorGlobalPosition, IAgeScreen screen, Vector2 offset, Vector2 margin)
		{
			if (window == null)
			{
				return;
			}

			float x = anchorGlobalPosition.x + offset.x + margin.x;
			float y = anchorGlobalPosition.yMax + offset.y + margin.y;
			AgeTransform root = (screen != null) ? screen.Root : null;
			if (root != null)
			{
				if (y + window.Height > root.Height)
				{
					y = anchorGlobalPosition.y - window.Height - margin.y;
				}

				x = Mathf.Clamp(x, 0f, Mathf.Max(0f, root.Width - window.Width));
				y = Mathf.Clamp(y, 0f, Mathf.Max(0f, root.Height - window.Height));
			}

			window.X = x;
			window.Y = y;
		}
	}
}
