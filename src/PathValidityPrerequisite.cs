using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Met when the object a subclass's path leads to from the context carries the descriptor named in
/// the content: e.g. a research descriptor on the empire's research object.
/// </summary>
public abstract class PathValidityPrerequisite : Prerequisite
{
	private SimulationPath simulationPath;

	protected PathValidityPrerequisite()
	{
	}

	protected PathValidityPrerequisite(string descriptorReference, bool inverted, params string[] flags)
	{
		this.PrerequisiteContent = descriptorReference;
		this.Inverted = inverted;
		this.XmlSerializableFlags = (flags != null && flags.Length > 0) ? string.Join(",", flags) : null;
	}

	// The name of the descriptor the content names.
	public Cyrotor.StaticString SimulationDescriptorReference
	{
		get
		{
			return string.IsNullOrEmpty(this.PrerequisiteContent) ? Cyrotor.StaticString.Empty : new Cyrotor.StaticString(this.PrerequisiteContent.Trim());
		}
	}

	/// <summary>
	/// Path, from the context object, of the object that must carry the descriptor.
	/// </summary>
	protected abstract string DescriptorPath { get; }

	public override bool Check(PrerequisiteContext context)
	{
		bool found = false;
		if (context != null && context.SimulationObject != null && !string.IsNullOrEmpty(this.PrerequisiteContent))
		{
			if (this.simulationPath == null)
			{
				this.simulationPath = new SimulationPath(this.DescriptorPath + "," + this.PrerequisiteContent.Trim());
			}

			found = this.simulationPath.GetFirstValidatedObject(context.SimulationObject) != null;
		}

		return found != this.Inverted;
	}
}
