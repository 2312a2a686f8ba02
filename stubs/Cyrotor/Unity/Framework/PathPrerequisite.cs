// Stand-in for the Cyrotor framework: passes when the simulation path finds an object from the context.
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.Framework
{
	public class PathPrerequisite : Prerequisite
	{
		private SimulationPath simulationPath;

		public override string PrerequisiteContent
		{
			get
			{
				return base.PrerequisiteContent;
			}

			protected set
			{
				base.PrerequisiteContent = value;
				this.simulationPath = string.IsNullOrEmpty(value) ? null : new SimulationPath(value.Trim());
			}
		}

		public SimulationPath SimulationPath
		{
			get { return this.simulationPath; }
		}

		public override bool Check(PrerequisiteContext context)
		{
			bool found = this.simulationPath != null && context != null && context.SimulationObject != null
				&& this.simulationPath.GetFirstValidatedObject(context.SimulationObject) != null;
			return found != this.Inverted;
		}
	}
}
