using System;

/// <summary>
/// Event for notifying that a the content of a tradable category has changed.
/// </summary>
public class TradableCategoryUpdatedEventArgs : EventArgs
{
    /// <summary>Initializes a new instance of the <see cref="TradableCategoryUpdatedEventArgs"/> class.</summary>
    /// <param name="tradableCategory">The tradable category to update</param>
    public TradableCategoryUpdatedEventArgs(TradableCategory tradableCategory)
    {
        // Carries the changed category to listeners; the argument is stored as given, including
        // null.
        this.TradableCategory = tradableCategory;
    }

    /// <summary>Gets the tradable category.</summary>
    /// <value>The tradable category.</value>
    public TradableCategory TradableCategory { get; private set; }
}
