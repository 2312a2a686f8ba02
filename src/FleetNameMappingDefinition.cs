/*
 * Defines an XML-loaded datatable element: a list of fleet name titles, each holding adjectives,
 * all carrying a localization key.
 */
#region

using System.Xml.Serialization;
using Cyrotor;

#endregion

public class FleetNameMappingDefinition : DatatableElement
{
    public FleetNameMappingDefinition()
    {
    }

    [XmlElement(Type = typeof(FleetNameTitle), ElementName = "FleetNameTitle")]
    public FleetNameTitle[] FleetNameTitles { get; private set; }

    public abstract class LocalizedElement
    {
        protected LocalizedElement()
        {
        }

        [XmlIgnore]
        public StaticString LocalizationKey { get; private set; }

        /// <summary>
        /// Lets the XML serializer read and write the key as a plain string, while code uses the
        /// StaticString property above.
        /// </summary>
        [XmlAttribute("LocalizationKey")]
        public string XmlSerializableLocalizationKey
        {
            get
            {
                return this.LocalizationKey;
            }

            set
            {
                this.LocalizationKey = value;
            }
        }
    }

    public class FleetNameTitle : LocalizedElement
    {
        public FleetNameTitle()
        {
        }

        [XmlElement(Type = typeof(FleetNameAdjective), ElementName = "FleetNameAdjective")]
        public FleetNameAdjective[] FleetNameAdjectives { get; private set; }
    }

    public class FleetNameAdjective : LocalizedElement
    {
        public FleetNameAdjective()
        {
        }
    }
}
