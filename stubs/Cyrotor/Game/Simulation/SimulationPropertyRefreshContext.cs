// Stand-in for the framework's simulation: the context a property refresh runs in, one per context index.
using System.Collections.Generic;

namespace Cyrotor.Unity.Simulation
{
	public class SimulationPropertyRefreshContext
	{
		private static readonly Dictionary<int, SimulationPropertyRefreshContext> contexts = new Dictionary<int, SimulationPropertyRefreshContext>();

		private SimulationPropertyRefreshContext(int contextIndex)
		{
			this.ContextIndex = contextIndex;
		}

		public int ContextIndex { get; private set; }

		public static SimulationPropertyRefreshContext GetContext(int contextIndex)
		{
			SimulationPropertyRefreshContext context;
			if (!SimulationPropertyRefreshContext.contexts.TryGetValue(contextIndex, out context))
			{
				context = new SimulationPropertyRefreshContext(contextIndex);
				SimulationPropertyRefreshContext.contexts.Add(contextIndex, context);
			}
			return context;
		}
	}
}
