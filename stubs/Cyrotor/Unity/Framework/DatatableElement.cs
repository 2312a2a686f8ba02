// Stand-in for the Cyrotor framework: base of the definitions loaded from the XML data files.
using System.Xml.Serialization;

namespace Cyrotor.Unity.Framework
{
	public class DatatableElement : IDatatableElement
	{
		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return (object)this.Name == null ? null : this.Name.ToString();
			}

			set
			{
				this.Name = value == null ? null : new StaticString(value);
			}
		}

		public virtual void PostDeserialization()
		{
		}

		public override string ToString()
		{
			return this.XmlSerializableName;
		}
	}
}
