// Stand-in for the Unity engine: Light, a light source; keeps its colour, lights nothing.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color
		{
			get;
			set;
		}
	}
}
