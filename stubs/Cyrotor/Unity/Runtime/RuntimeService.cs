// Stand-in for the Cyrotor framework: keeps the runtime and tells its listeners when it changes.
using System;

namespace Cyrotor.Unity.Runtime
{
	public class RuntimeService : IRuntimeService
	{
		public RuntimeService()
		{
			this.VanillaModuleName = "Vanilla";
		}

		public event EventHandler<RuntimeChangeEventArgs> RuntimeChange;

		public Runtime Runtime { get; private set; }

		public string VanillaModuleName { get; set; }

		public void ChangeRuntime(RuntimeChangeAction action, Runtime runtime)
		{
			this.Runtime = runtime;
			if (this.RuntimeChange != null)
			{
				this.RuntimeChange(this, new RuntimeChangeEventArgs(action, runtime));
			}
		}
	}
}
