// Stand-in for the framework's simulation path: "/"-separated steps from an object (".." parent, a name, tag or descriptor for children).
namespace Cyrotor.Unity.Simulation
{
	using System;
	using System.Collections.Generic;

	public class SimulationPath
	{
		private readonly string[] steps;

		private readonly string text;

		public SimulationPath(string path)
		{
			this.text = path ?? string.Empty;
			this.steps = this.text.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public int Length
		{
			get
			{
				return this.steps.Length;
			}
		}

		public PathTokens this[int index]
		{
			get
			{
				return new PathTokens(this.steps[index]);
			}
		}

		public void FillValidatedObjects(SimulationObject context, List<SimulationObject> result)
		{
			result.AddRange(this.GetValidatedObjects(context));
		}

		public SimulationObject GetFirstValidatedObject(SimulationObject context)
		{
			SimulationObject[] objects = this.GetValidatedObjects(context);
			return (objects.Length > 0) ? objects[0] : null;
		}

		public SimulationObject[] GetValidatedObjects(SimulationObjectWrapper context)
		{
			return this.GetValidatedObjects((context != null) ? context.SimulationObject : null);
		}

		public SimulationObject[] GetValidatedObjects(SimulationObject context)
		{
			List<SimulationObject> current = new List<SimulationObject>();
			if (context == null)
			{
				return current.ToArray();
			}

			current.Add(context);
			foreach (string step in this.steps)
			{
				List<SimulationObject> next = new List<SimulationObject>();
				foreach (SimulationObject simulationObject in current)
				{
					if (step == "..")
					{
						if (simulationObject.Parent != null && !next.Contains(simulationObject.Parent))
						{
							next.Add(simulationObject.Parent);
						}
					}
					else if (step == ".")
					{
						next.Add(simulationObject);
					}
					else
					{
						if (SimulationPath.Matches(simulationObject, step) && !next.Contains(simulationObject))
						{
							next.Add(simulationObject);
						}

						foreach (SimulationObject child in simulationObject.Children)
						{
							if (SimulationPath.Matches(child, step) && !next.Contains(child))
							{
								next.Add(child);
							}
						}
					}
				}

				current = next;
			}

			return current.ToArray();
		}

		public bool IsDestinationValid(SimulationObject source, SimulationObject destination)
		{
			return destination != null && Array.IndexOf(this.GetValidatedObjects(source), destination) >= 0;
		}

		/// <summary>
		/// Like the two-argument form; when the destination is not on the path, the first object the path does reach is handed back.
		/// </summary>
		public bool IsDestinationValid(SimulationObject source, SimulationObject destination, ref SimulationObject foundObject)
		{
			SimulationObject[] objects = this.GetValidatedObjects(source);
			if (destination != null && Array.IndexOf(objects, destination) >= 0)
			{
				return true;
			}

			if (objects.Length > 0)
			{
				foundObject = objects[0];
			}

			return false;
		}

		/// <summary>
		/// Whether a modifier held by the source reaches the destination, one of its descendants: the steps name, in
		/// order, objects on the way down from the source, the last one naming the destination itself.
		/// </summary>
		public bool IsForwardedTo(SimulationObject source, SimulationObject destination)
		{
			int step = this.steps.Length - 1;
			if (step < 0 || destination == null || !SimulationPath.Matches(destination, this.steps[step]))
			{
				return false;
			}

			for (SimulationObject simulationObject = destination.Parent; simulationObject != null && simulationObject != source && step > 0; simulationObject = simulationObject.Parent)
			{
				if (SimulationPath.Matches(simulationObject, this.steps[step - 1]))
				{
					step--;
				}
			}

			return step == 0;
		}

		public bool IsSimulationObjectValid(SimulationObjectWrapper simulationObjectWrapper)
		{
			return simulationObjectWrapper != null && this.IsSimulationObjectValid(simulationObjectWrapper.SimulationObject);
		}

		public bool IsSimulationObjectValid(SimulationObject simulationObject)
		{
			return this.GetValidatedObjects(simulationObject).Length > 0;
		}

		/// <summary>
		/// Whether the path leads somewhere from the object; with either semantic one object found is enough.
		/// </summary>
		public bool IsSimulationObjectValid(SimulationObject simulationObject, PathNavigatorSemantic semantic)
		{
			return this.IsSimulationObjectValid(simulationObject);
		}

		/// <summary>
		/// Whether the step at the given index names one of the tags (".." and "." accept anything).
		/// </summary>
		public bool ValidateTagsAt(Tags tags, int index)
		{
			if (index < 0 || index >= this.steps.Length)
			{
				return false;
			}

			string step = this.steps[index];
			if (step == ".." || step == ".")
			{
				return true;
			}

			if (tags == null)
			{
				return false;
			}

			foreach (string token in step.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!tags.Contains(token.Trim().TrimStart('#')))
				{
					return false;
				}
			}

			return true;
		}

		public override string ToString()
		{
			return this.text;
		}

		/// <summary>
		/// An object matches a step when each of its ","-separated names is its name, a tag, or a descriptor name or type.
		/// </summary>
		private static bool Matches(SimulationObject simulationObject, string step)
		{
			foreach (string token in step.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string name = token.Trim().TrimStart('#');
				if (!(simulationObject.Name == name || simulationObject.HasTag(name) || simulationObject.GetDescriptorByName(name) != null || simulationObject.GetDescriptorFromType(name) != null))
				{
					return false;
				}
			}

			return true;
		}
	}
}
