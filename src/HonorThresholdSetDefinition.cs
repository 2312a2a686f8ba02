/*
 * A datatable element that groups honor thresholds under a class string read from the "Class"
 * attribute. GetHonorThresholdDefinition finds a threshold by name. PostDeserialization sets each
 * threshold's Index to its position in the array.
 */
using System.Xml.Serialization;

public class HonorThresholdSetDefinition : DatatableElement
{
	[XmlIgnore]
	public Cyrotor.StaticString DefaultClass
	{
		get;
		private set;
	}

	[XmlAttribute("Class")]
	public string XmlSerializableDefaultClass
	{
		get
		{
			return this.DefaultClass;
		}
		set
		{
			this.DefaultClass = value;
		}
	}

	[XmlElement("HonorThresholdDefinition")]
	public HonorThresholdDefinition[] HonorThresholdDefinitions
	{
		get;
		protected set;
	}

	/// <summary>
	/// This is a linear scan that returns the first threshold with an equal name, or null when none
	/// matches.
	/// </summary>
	public HonorThresholdDefinition GetHonorThresholdDefinition(Cyrotor.StaticString name)
	{
		for (int i = 0; i < this.HonorThresholdDefinitions.Length; i++)
		{
			if (this.HonorThresholdDefinitions[i].Name == name)
			{
				return this.HonorThresholdDefinitions[i];
			}
		}
		return null;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Index mirrors the position in the array, so the third threshold gets Index 2. This must
		// run after base post-processing.
		for (int i = 0; i < this.HonorThresholdDefinitions.Length; i++)
		{
			this.HonorThresholdDefinitions[i].Index = i;
		}
	}
}
