// Stand-in for the framework's property list of a simulation object: Count and the Data array.
namespace Cyrotor.Unity.Simulation
{
	using System.Collections;
	using System.Collections.Generic;

	public class SimulationPropertyCollection : IEnumerable<SimulationProperty>
	{
		public SimulationPropertyCollection(SimulationProperty[] data)
		{
			this.Data = data;
		}

		public int Count
		{
			get
			{
				return this.Data.Length;
			}
		}

		public SimulationProperty[] Data { get; private set; }

		public SimulationProperty this[int index]
		{
			get
			{
				return this.Data[index];
			}
		}

		public IEnumerator<SimulationProperty> GetEnumerator()
		{
			return ((IEnumerable<SimulationProperty>)this.Data).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
