// Stand-in for the Unity engine: LineRenderer keeps the points and colours of the line it would draw.
namespace UnityEngine
{
	using System.Collections.Generic;

	public class LineRenderer : Renderer
	{
		private readonly Dictionary<int, Vector3> positions = new Dictionary<int, Vector3>();
		private Color startColor = Color.white;
		private Color endColor = Color.white;

		public void SetPosition(int index, Vector3 position)
		{
			this.positions[index] = position;
		}

		public void SetColors(Color start, Color end)
		{
			this.startColor = start;
			this.endColor = end;
		}
	}
}
