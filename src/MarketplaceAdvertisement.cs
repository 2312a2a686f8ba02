/*
 * Holds one empire's marketplace advertisement for a named item: its remaining lifetime in turns,
 * whether it is anonymous and whether it carries a notification. The object stores state only, and
 * its five values round-trip through the attribute serializer.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class MarketplaceAdvertisement : ISerializable
{
    #region identity
    /// <summary>
    /// The lifetime argument becomes RemainingLifetime, the only property with a public setter, so
    /// owners can count it down after construction.
    /// </summary>
    public MarketplaceAdvertisement(int empireIndex, StaticString itemName, int lifetime, bool anonymous, bool hasNotification)
    {
        EmpireIndex = empireIndex;
        ItemName = itemName;
        RemainingLifetime = lifetime;
        IsAnonymous = anonymous;
        HasNotification = hasNotification;
    }

    /// <summary>
    /// Parameterless form left for the serializer, which then fills every property through
    /// SerializeAttributes.
    /// </summary>
    private MarketplaceAdvertisement()
    {
    }
    #endregion

    #region properties
    public int EmpireIndex
    {
        get;
        private set;
    }

    public StaticString ItemName
    {
        get;
        private set;
    }

    public int RemainingLifetime
    {
        get;
        set;
    }

    public bool IsAnonymous
    {
        get;
        private set;
    }

    public bool HasNotification
    {
        get;
        private set;
    }
    #endregion

    #region ISerializable members
    /// <summary>
    /// Each property is reassigned from the serializer's return value, so the same method both
    /// writes on save and restores on load.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", EmpireIndex);
        ItemName = serializer.SerializeAttribute<StaticString>("ItemName", ItemName);
        RemainingLifetime = serializer.SerializeAttribute<int>("RemainingLifetime", RemainingLifetime);
        IsAnonymous = serializer.SerializeAttribute<bool>("IsAnonymous", IsAnonymous);
        HasNotification = serializer.SerializeAttribute<bool>("HasNotification", HasNotification);
    }

    /// <summary>
    /// No child elements are written, so everything persisted is in the attributes above.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
    #endregion
}
