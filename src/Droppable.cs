/*
 * Base class for entries in a Droplist, holding the XML-read values the list uses to choose among
 * them and default GUI and tooltip behaviour for subclasses to override. Weight drives the
 * weighted draw and MaxTurn the turn-progression selection; binary and attribute serialization and
 * GUI text are left abstract for each concrete droppable.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using UnityEngine;

public abstract class Droppable : IDroppable, IBinarySerializable, Cyrotor.Serialization.ISerializable
{
    #region Constructors and Destructors

    /// <summary>
    /// The serializer does not apply DefaultValue, so these match the attribute defaults:
    /// duplicates allowed, weight 1, no turn limit.
    /// </summary>
    public Droppable()
    {
        this.CanHaveDuplicate = true;
        this.Weight = 1;
        this.MaxTurn = 0;
    }

    #endregion

    #region Public Properties

    [XmlAttribute("CanHaveDuplicate"), DefaultValue(true)]
    public bool CanHaveDuplicate { get; set; }

    [XmlAttribute("Weight"), DefaultValue(1)]
    public int Weight { get; set; }

    [XmlAttribute("MaxTurn"), DefaultValue(0)]
    public int MaxTurn { get; set; }

    [XmlIgnore]
    public virtual string GUISymbol
    {
        get { return string.Empty; }
    }

    [XmlIgnore]
    public virtual string Category
    {
        get { return string.Empty; }
    }

    public virtual Texture2D CategoryIcon
    {
        get
        {
            Gui.LogWarning("No MiniatureIcon defined for DroppableType {0}", this.GetType());
            return null;
        }
    }

    public virtual Color CategoryColor
    {
        get
        {
            return Color.white;
        }
    }

    public virtual Color SubCategoryColor
    {
        get
        {
            Gui.LogWarning("No SubCategoryColor defined for DroppableType {0}", this.GetType());
            return Color.grey;
        }
    }

    #endregion

    #region Public Methods and Operators

    public virtual void PostDeserialization(StaticString parent)
    {
    }

    public virtual void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
    {
        tooltip.Class = string.Empty;
        tooltip.Content = string.Empty;
        tooltip.Target = null;
        tooltip.Context = null;
    }

    /// <summary>
    /// Returns false unless a subclass overrides it, so by default no two droppables compare equal,
    /// not even an instance with itself.
    /// </summary>
    public virtual bool Equals(IDroppable other)
    {
        return false;
    }

    #endregion

    #region ISerializable Members
    public abstract void Deserialize(BinaryReader reader);
    public abstract void Serialize(BinaryWriter writer);
    #endregion

    #region Methods

    public abstract string ToGuiString();

    public abstract void SerializeAttributes(IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider);
    public abstract void SerializeElements(IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider);

    #endregion Methods
}
