// Stand-in for the Unity engine: SpriteRenderer, draws a sprite; keeps its tint and flip.
namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		private Color colorValue = Color.white;

		public Color color
		{
			get
			{
				return this.colorValue;
			}
			set
			{
				this.colorValue = value;
			}
		}

		public bool flipX
		{
			get;
			set;
		}
	}
}
