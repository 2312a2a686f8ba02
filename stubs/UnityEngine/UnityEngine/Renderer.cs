// Stand-in for the Unity engine: Renderer, what draws an object; keeps its materials and enabled state, draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool enabledValue = true;
		private Material[] materialsValue = new Material[0];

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

		public Material material
		{
			get
			{
				return (this.materialsValue.Length > 0) ? this.materialsValue[0] : null;
			}
			set
			{
				this.materialsValue = new Material[] { value };
			}
		}

		public Material sharedMaterial
		{
			get
			{
				return this.material;
			}
			set
			{
				this.material = value;
			}
		}

		public Material[] materials
		{
			get
			{
				return this.materialsValue;
			}
			set
			{
				this.materialsValue = value ?? new Material[0];
			}
		}
	}
}
