/*
 * Data-table list of name fragments read from repeated NameFragment XML elements.
 * NameGeneratorDefinition draws one at random for each matching list token.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class NameListDefinition : DatatableElement
{
    #region Constructors
    public NameListDefinition()
    {
    }
    #endregion

    #region Properties
    [XmlElement(Type = typeof(string), ElementName = "NameFragment")]
    public string[] NameFragments { get; protected set; }
    #endregion
}
