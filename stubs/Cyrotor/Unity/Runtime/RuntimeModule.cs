// Stand-in for the Cyrotor framework: a module (the base game or a mod) that the runtime loaded.
namespace Cyrotor.Unity.Runtime
{
	public class RuntimeModule
	{
		public RuntimeModule(string name, RuntimeModuleType type)
		{
			this.Name = name;
			this.Type = type;
		}

		public string Name { get; private set; }

		public RuntimeModuleType Type { get; private set; }

		public string[] Plugins { get; set; }

		public bool ModifiesGameplay { get; set; }
	}
}
