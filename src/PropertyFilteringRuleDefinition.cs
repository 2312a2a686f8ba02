/*
 * Holds one property filtering rule read from XML data: a category, typed prerequisites, property
 * names and path tags. The XML serializer fills plain string members, and the public StaticString
 * accessors convert them. The name and tag arrays are built on first read and cached in private
 * fields.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class PropertyFilteringRuleDefinition : DatatableElement, IPrerequisiteProvider
  {
    public static readonly StaticString CategoryEmpire = (StaticString) "Empire";
    public static readonly StaticString CategoryAffinity = (StaticString) "Affinity";
    /// <summary>
    /// Both caches stay null until their accessor first runs. After that, changes to the serialized
    /// string arrays are not reflected.
    /// </summary>
    private StaticString[] propertyNames;
    private StaticString[] pathTags;

    public PropertyFilteringRuleDefinition()
    {
    }

    [XmlIgnore]
    public StaticString Category { get; private set; }

    /// <summary>
    /// Converts between the XML Category attribute string and the StaticString form used in code.
    /// </summary>
    [XmlAttribute(AttributeName = "Category", Type = typeof (string))]
    public string XmlSerializableCategory
    {
      get
      {
        return (string) this.Category;
      }
      set
      {
        this.Category = ((StaticString) value);
      }
    }

    /// <summary>
    /// Each element name maps to its own prerequisite subtype, so both kinds can appear in one
    /// array.
    /// </summary>
    [XmlElement(Type = typeof (PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof (InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlIgnore]
    public StaticString[] PropertyNames
    {
      get
      {
        // A missing or empty source produces an empty array, so callers never receive null.
        if (this.propertyNames == null)
        {
          if (this.XmlSerializablePropertyNames != null && this.XmlSerializablePropertyNames.Length > 0)
          {
            this.propertyNames = new StaticString[this.XmlSerializablePropertyNames.Length];
            for (int index = 0; index < this.XmlSerializablePropertyNames.Length; ++index)
              this.propertyNames[index] = (StaticString) this.XmlSerializablePropertyNames[index];
          }
          else
            this.propertyNames = new StaticString[0];
        }
        return this.propertyNames;
      }
    }

    [XmlElement(Type = typeof (string), ElementName = "PropertyName")]
    public string[] XmlSerializablePropertyNames { get; set; }

    [XmlIgnore]
    public StaticString[] PathTags
    {
      get
      {
        // Follows the same lazy rule as PropertyNames: a missing or empty source yields an empty
        // array, and the result is cached after the first read.
        if (this.pathTags == null)
        {
          if (this.XmlSerializablePathTags != null && this.XmlSerializablePathTags.Length > 0)
          {
            this.pathTags = new StaticString[this.XmlSerializablePathTags.Length];
            for (int index = 0; index < this.XmlSerializablePathTags.Length; ++index)
              this.pathTags[index] = (StaticString) this.XmlSerializablePathTags[index];
          }
          else
            this.pathTags = new StaticString[0];
        }
        return this.pathTags;
      }
    }

    [XmlElement(Type = typeof (string), ElementName = "PathTag")]
    public string[] XmlSerializablePathTags { get; set; }
  }
