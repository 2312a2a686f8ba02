// Stand-in for the Unity engine: LayerMask maps layer names to layer numbers (the built-in ones, then project layers numbered as first asked).
namespace UnityEngine
{
	using System.Collections.Generic;

	/// <summary>
	/// Unknown layer names get the next number from 8 to 31 here; Unity returns -1 for them.
	/// </summary>
	public struct LayerMask
	{
		private static readonly Dictionary<string, int> layersByName = new Dictionary<string, int>
		{
			{ "Default", 0 },
			{ "TransparentFX", 1 },
			{ "Ignore Raycast", 2 },
			{ "Water", 4 },
			{ "UI", 5 }
		};

		private static int nextUserLayer = 8;

		private int mask;

		public int value
		{
			get
			{
				return this.mask;
			}
			set
			{
				this.mask = value;
			}
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			int layer;
			if (!LayerMask.layersByName.TryGetValue(layerName, out layer))
			{
				if (LayerMask.nextUserLayer > 31)
				{
					return -1;
				}
				layer = LayerMask.nextUserLayer++;
				LayerMask.layersByName.Add(layerName, layer);
			}
			return layer;
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask result = default(LayerMask);
			result.mask = intVal;
			return result;
		}
	}
}
