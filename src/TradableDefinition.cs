/*
 * Base for market item definitions loaded from XML, each with a BasePrice formula, a category and
 * subcategory reference, and simulation descriptor references. Setting the formula tokenizes it
 * once into reverse Polish notation. Subclasses then evaluate those tokens in GetTradableBaseValue
 * against the one static InterpreterContext, which the hero, resource and ship definitions share
 * and lock while they clear it, register variables and execute. Category and SubCategory are
 * resolved lazily from the databases by the reference strings read from the XML attributes.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;


[DebuggerDisplay("TradableDefinition {Name} Category {Category} SubCategory {SubCategory}")]
public abstract class TradableDefinition : DatatableElement
{
    #region Static Properties

    /// <summary>
    /// Shared by every definition and thread, so callers lock on it and call Clear before
    /// registering their own variables; each evaluation then starts from an emptied context.
    /// </summary>
    protected static readonly InterpreterContext InterpreterContext = new InterpreterContext();

    #endregion

    #region Fields

    /// <summary>
    /// Formula tokens in reverse Polish order, filled by the BaseValueFormula setter and passed to
    /// Interpreter.Execute by subclasses.
    /// </summary>
    protected object[] baseValueFormulaTokens;

    private string privateBaseValueFormula;

    #endregion

    #region Private Fields

    private TradableCategoryDefinition privateCategory;

    private TradableSubCategoryDefinition privateSubCategory;

    private SimulationDescriptor[] privateDescriptors;

    #endregion

    #region Properties

    [XmlElement("BasePrice")]
    public string BaseValueFormula
    {
        get
        {
            return this.privateBaseValueFormula;
        }
        // Tokenizing here means a formula read from XML is parsed once, not on every price
        // evaluation.
        protected set
        {
            this.privateBaseValueFormula = value;
            this.baseValueFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
        }
    }

    [XmlIgnore]
    public TradableCategoryDefinition Category
    {
        get
        {
            // A failed lookup leaves the field null, so the next access searches again and logs
            // the error again.
            if (this.privateCategory == null)
            {
                IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
                Diagnostics.Assert(database != null);
                if (database.TryGetValue(this.XmlSerializableCategoryReference, out this.privateCategory) == false)
                {
                    Diagnostics.LogError("Could not retrieve TradableCategoryDefinition '{0}'", this.XmlSerializableCategoryReference);
                }
            }

            return this.privateCategory;
        }
    }

    [XmlIgnore]
    public TradableSubCategoryDefinition SubCategory
    {
        get
        {
            // Same lazy, retry-on-failure lookup as Category, against the subcategory database.
            if (this.privateSubCategory == null)
            {
                IDatabase<TradableSubCategoryDefinition> database = Databases.GetDatabase<TradableSubCategoryDefinition>(false);
                Diagnostics.Assert(database != null);
                if (database.TryGetValue(this.XmlSerializableSubCategoryReference, out this.privateSubCategory) == false)
                {
                    Diagnostics.LogError("Could not retrieve TradableSubCategoryDefinition '{0}'", this.XmlSerializableSubCategoryReference);
                }
            }

            return this.privateSubCategory;
        }
    }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // The helper receives the cache field by ref, so it can fill it from the references
            // and reuse it on later calls.
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.privateDescriptors);
        }
    }

    [XmlAttribute("Category")]
    public string XmlSerializableCategoryReference { get; private set; }
    [XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategoryReference { get; private set; }
    [XmlElement("SimulationDescriptorReference")]
    public SimulationDescriptorReference[] SimulationDescriptorReferences { get; protected set; }

    #endregion

    #region Methods

    public static void ClearStaticInterpreters()
    {
        if (InterpreterContext != null)
            InterpreterContext.Clear();
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // This only logs: a definition without a BasePrice still loads, with whatever tokens the
        // setter produced, or none if the setter never ran.
        if (string.IsNullOrEmpty(this.BaseValueFormula))
        {
            Diagnostics.LogError("{0} {1} has no BasePrice", this.GetType(), this.Name);
        }
    }

    public abstract float GetTradableBaseValue(object parameter);

    #endregion
}
