// Stand-in for the Unity engine: Behaviour, a component that can be enabled or disabled.
namespace UnityEngine
{
	public class Behaviour : Component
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

		public bool isActiveAndEnabled
		{
			get
			{
				return this.enabledValue && this.gameObject != null && this.gameObject.activeInHierarchy;
			}
		}
	}
}
