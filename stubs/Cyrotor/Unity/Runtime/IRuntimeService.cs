// Stand-in for the Cyrotor framework: the service that holds the running runtime.
using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Runtime
{
	public interface IRuntimeService : IService
	{
		event EventHandler<RuntimeChangeEventArgs> RuntimeChange;

		Runtime Runtime { get; }

		string VanillaModuleName { get; }
	}
}
