// Stand-in for the Cyrotor framework: what prerequisites are checked against (a simulation object and named values).
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.Framework
{
	public class PrerequisiteContext
	{
		private SimulationObject simulationObject;
		private InterpreterContext interpreterContext;

		public PrerequisiteContext()
		{
			this.interpreterContext = new InterpreterContext();
		}

		public PrerequisiteContext(SimulationObject simulationObject)
			: this()
		{
			this.SimulationObject = simulationObject;
		}

		public SimulationObject SimulationObject
		{
			get
			{
				return this.simulationObject;
			}

			set
			{
				this.simulationObject = value;
				if (value != null)
				{
					this.interpreterContext.Register(InterpreterContext.ContextName, value);
				}
				else
				{
					this.interpreterContext.Unregister(InterpreterContext.ContextName);
				}
			}
		}

		/// <summary>
		/// The named values formulas read; the simulation object is registered in it under InterpreterContext.ContextName.
		/// </summary>
		public InterpreterContext InterpreterContext
		{
			get
			{
				return this.interpreterContext;
			}

			set
			{
				this.interpreterContext = value ?? new InterpreterContext();
				if (this.simulationObject != null)
				{
					this.interpreterContext.Register(InterpreterContext.ContextName, this.simulationObject);
				}
			}
		}

		public void Register(StaticString name, object value)
		{
			if (name.ToString() == InterpreterContext.ContextName.ToString())
			{
				this.SimulationObject = value as SimulationObject;
				return;
			}

			this.interpreterContext.Register(name, value);
		}

		public void Clear()
		{
			this.simulationObject = null;
			this.interpreterContext.Clear();
		}
	}
}
