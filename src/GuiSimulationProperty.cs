/*
 * Wraps a named simulation property for the GUI and binds it to the resource property set stored
 * under that name in a shared static database, falling back to a single item for the name itself
 * when none is found.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;

public class GuiSimulationProperty : GuiWrapper
{
    #region Fields

    /// <summary>
    /// Must be assigned before any instance is constructed, since the constructor's Bind reads it.
    /// </summary>
    public static IDatabase<GuiResourcePropertySet> ResourcePropertySetsDatabase;

    #endregion

    #region IGuiWrapper implementation

    public override string Category { get { return "CategorySimulationProperty"; } }

    public override string TooltipClass { get { return "SimulationProperty"; } }

    #endregion

    #region Constructors and destructors

    public GuiSimulationProperty(string name)
        : base(name)
    {
        this.Bind(name);
    }

    #endregion

    #region Other properties

    public GuiResourcePropertySetItem[] Properties { get; set; }

    public StaticString StockProperty { get; set; }

    public float StockBonus { get; set; }

    #endregion

    #region Public methods

    /// <summary>
    /// The base binding runs first; Properties is then replaced on every call.
    /// </summary>
    public void Bind(string name)
    {
        base.Bind(name);
        GuiResourcePropertySet guiResourcePropertySet;
        if (GuiSimulationProperty.ResourcePropertySetsDatabase.TryGetValue(name, out guiResourcePropertySet))
        {
            this.Properties = guiResourcePropertySet.Properties;
        }
        else
        {
            this.Properties = new[] { new GuiResourcePropertySetItem(name) };
        }
    }

    #endregion
}
