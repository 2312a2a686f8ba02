// Stand-in for the Cyrotor framework: a group of prerequisites; passes when all of them pass (or, with AnyOf, one of them).
using System.Xml.Serialization;

namespace Cyrotor.Unity.Framework
{
	public class MetaPrerequisite : Prerequisite
	{
		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		[XmlElement(Type = typeof(MetaPrerequisite), ElementName = "MetaPrerequisite")]
		public Prerequisite[] Prerequisites { get; set; }

		[XmlAttribute("AnyOf")]
		public bool AnyOf { get; set; }

		public override bool Check(PrerequisiteContext context)
		{
			bool result = !this.AnyOf;
			if (this.Prerequisites != null && this.Prerequisites.Length > 0)
			{
				foreach (Prerequisite prerequisite in this.Prerequisites)
				{
					bool passed = prerequisite == null || prerequisite.Check(context);
					if (this.AnyOf && passed)
					{
						result = true;
						break;
					}

					if (!this.AnyOf && !passed)
					{
						result = false;
						break;
					}
				}
			}
			else
			{
				result = true;
			}

			return result != this.Inverted;
		}
	}
}
