/*
 * Serves as the base for display wrappers that look up a named GuiElement and expose its localized
 * title, description, symbol, alt title, image and color. Bind resolves the element from a name
 * and resets the cached strings; the constructor calls it, and it can be called again to rebind.
 * The text getters fill their cache on first read and return an empty string, without caching,
 * while no element is bound. Subclasses override the virtual members to supply categories, tooltip
 * classes or different sources.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public abstract class GuiWrapper : ITitleProvider, IGuiCategoryProvider, IDescriptionProvider, IImageProvider, ISymbolProvider, IColorProvider
{
    /// <summary>
    /// Because Bind runs here, an override of EnforceValidGuiElement is evaluated before the
    /// derived constructor body runs and cannot rely on derived fields.
    /// </summary>
    public GuiWrapper(string wrappedObjectName)
    {
        Bind(wrappedObjectName);
    }

    /// <summary>
    /// Being private, this constructor is not reachable by derived classes, so they all construct
    /// through the public one and get a name bound.
    /// </summary>
    private GuiWrapper()
    { }

    public virtual bool EnforceValidGuiElement
    {
        get { return false; }
    }

    public StaticString Name
    {
        get { return name; }
    }

    public virtual string Title
    {
        get
        {
            // An empty localized result is not treated as cached, so the lookup repeats on later
            // reads.
            if (string.IsNullOrEmpty(title))
            {
                if (this.guiElement != null)
                {
                    this.title = Gui.Localize(this.guiElement.Title);
                    // A string left unchanged by localization is taken as a missing translation
                    // and logged; the untranslated key is still cached and returned.
                    if (this.title == this.guiElement.Title)
                    {
                        Gui.LogWarning("Missing translation for {0}", this.guiElement.Title);
                    }
                }
                else
                {
                    return string.Empty;
                }
            }

            return this.title;
        }
    }

    public virtual string Category
    {
        get { return string.Empty; }
    }

    public virtual string CategoryTitle
    {
        get
        {
            return Gui.GetLocalizedTitle(Category, false);
        }
    }

    public virtual string SubCategory
    {
        get { return string.Empty; }
    }

    public virtual bool UseSubCategoryGuiElement
    {
        get
        {
            return true;
        }
    }

    public virtual bool DisplaySubCategoryString
    {
        get { return true; }
    }

    public virtual string Description
    {
        get
        {
            if (string.IsNullOrEmpty(description))
            {
                if (this.guiElement != null)
                {
                    this.description = Gui.Localize(this.guiElement.Description);
                    if (this.description == this.guiElement.Description)
                    {
                        Gui.LogWarning("Missing translation for {0}", this.guiElement.Description);
                    }
                }
                else
                {
                    return string.Empty;
                }
            }

            return this.description;
        }
    }

    public virtual string SymbolString
    {
        get
        {
            if (string.IsNullOrEmpty(symbolString))
            {
                if (this.guiElement != null)
                {
                    this.symbolString = Gui.GetSymbolString(this.guiElement.Name, true, false);
                }
                else
                {
                    return string.Empty;
                }
            }

            return this.symbolString;
        }
    }

    public virtual string AltTitle
    {
        get
        {
            if (string.IsNullOrEmpty(altTitle))
            {
                if (this.guiElement != null)
                {
                    this.altTitle = Gui.GetAltTitle(this.guiElement.Name);
                }
                else
                {
                    return string.Empty;
                }
            }

            return this.altTitle;
        }
    }

    public virtual Color Color
    {
        // Looked up by the wrapper's name on each read, with no cache and no use of the bound
        // element, so it does not depend on whether Bind found one.
        get { return Gui.GetColor(this.Name, true); }
    }

    public virtual bool TintMainImage
    {
        get { return false; }
    }

    public virtual string TooltipClass
    {
        get { return "SimpleDescription"; }
    }

    /// <summary>
    /// Rebinding replaces the element and clears any title, description, symbol or alt title already
    /// cached from the previous element.
    /// </summary>
    public void Bind(string wrappedObjectName)
    {
        this.name = wrappedObjectName;
        this.guiElement = Gui.GetGuiElement(this.name);
        // Getters only refill empty caches, so without this reset a rebound wrapper would keep
        // returning the previous element's text.
        this.title = this.description = this.symbolString = this.altTitle = null;

        // A missing element is logged only when the subclass enforces it; otherwise the wrapper
        // quietly yields empty text and a null image.
        if (this.guiElement == null && EnforceValidGuiElement)
        {
            Gui.LogWarning("Cannot find the GuiElement for '{0}'", this.name);
        }
    }

    public virtual string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
    {
        return string.Empty;
    }

    /// <summary>
    /// Returns null rather than a placeholder texture when no element is bound, so callers must
    /// handle a missing image.
    /// </summary>
    public virtual Texture2D GetImage(StaticString size)
    {
        if (this.guiElement != null)
        {
            return Gui.GetTexture(this.guiElement, size, null);
        }

        return null;
    }

    public override string ToString()
    {
        // For example, a GuiTroop gives its class name, a dash and the faction name it was bound
        // to.
        return string.Format("{0} - {1}", this.GetType().Name, this.Name);
    }

    protected GuiElement guiElement;

    private StaticString name;
    private string title;
    private string description;
    private string symbolString;
    private string altTitle;
}
