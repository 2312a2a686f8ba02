// Stand-in for the Cyrotor framework: a condition read from the data files; its flags say when it applies.
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Framework
{
	public class Prerequisite
	{
		private string prerequisiteContent;

		[XmlIgnore]
		public StaticString[] Flags { get; set; }

		[XmlAttribute("Flags")]
		public string XmlSerializableFlags
		{
			get
			{
				return this.Flags == null ? null : string.Join(",", this.Flags.Select(flag => flag.ToString()).ToArray());
			}

			set
			{
				this.Flags = string.IsNullOrEmpty(value) ? null : value.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(flag => new StaticString(flag)).ToArray();
			}
		}

		[XmlAttribute("Inverted")]
		public bool Inverted { get; set; }

		[XmlText]
		public virtual string PrerequisiteContent
		{
			get
			{
				return this.prerequisiteContent;
			}

			protected set
			{
				this.prerequisiteContent = value;
			}
		}

		public bool HasFlag(string flag)
		{
			if (this.Flags == null)
			{
				return false;
			}

			for (int i = 0; i < this.Flags.Length; i++)
			{
				if ((object)this.Flags[i] != null && this.Flags[i].ToString() == flag)
				{
					return true;
				}
			}

			return false;
		}

		public bool HasAnyFlag(string[] flags)
		{
			for (int i = 0; i < flags.Length; i++)
			{
				if (this.HasFlag(flags[i]))
				{
					return true;
				}
			}

			return false;
		}

		public virtual bool Check(PrerequisiteContext context)
		{
			return true;
		}
	}
}
