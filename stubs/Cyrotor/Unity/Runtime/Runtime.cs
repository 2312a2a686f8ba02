// Stand-in for the Cyrotor framework: the running modules and the settings registry they share.
using System.Collections.Generic;

namespace Cyrotor.Unity.Runtime
{
	public class Runtime
	{
		private static Registry registry = new Registry();

		public Runtime()
		{
			this.RuntimeModules = new List<RuntimeModule>();
			this.Configuration = new RuntimeModuleConfiguration[0];
		}

		public static Registry Registry
		{
			get { return Runtime.registry; }
			set { Runtime.registry = value ?? new Registry(); }
		}

		public RuntimeModuleConfiguration[] Configuration { get; set; }

		public List<RuntimeModule> RuntimeModules { get; private set; }
	}
}
