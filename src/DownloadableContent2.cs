/*
 * Defines content entry id 2, of Personal type with SharedByServer sharing. Its single restriction
 * is the Hero key HeroSophons03 with Shared accessibility.
 */
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

public class DownloadableContent2 : DownloadableContent
{
    public DownloadableContent2() : base(2u, DownloadableContent2.ReadOnlyName, 527500u, DownloadableContentType.Personal, true, DownloadableContentSharing.SharedByServer)
    {
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroSophons03", DownloadableContentAccessibility.Shared, false));
    }

    public override string Description
    {
        get
        {
            return "Newsletter Hero Sophons";
        }
    }

    internal const uint SteamAppId = 527500u;

    /// <summary>
    /// The name text EarlyAccessSubscriber is a separate literal from the Description text, and
    /// neither is derived from the other.
    /// </summary>
    internal static readonly StaticString ReadOnlyName = new StaticString("EarlyAccessSubscriber");
}
