// Stand-in for the Unity engine: Collider, a physics shape; keeps its enabled state (no physics here).
namespace UnityEngine
{
	public class Collider : Component
	{
		private bool enabledValue = true;

		public bool enabled
		{
			get
			{
				return this.enabledValue;
			}
			set
			{
				this.enabledValue = value;
			}
		}
	}
}
