// Stand-in for the Cyrotor framework: which module a runtime was configured with.
namespace Cyrotor.Unity.Runtime
{
	public class RuntimeModuleConfiguration
	{
		public RuntimeModuleConfiguration(string moduleName)
		{
			this.ModuleName = moduleName;
		}

		public string ModuleName { get; private set; }
	}
}
