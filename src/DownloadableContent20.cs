/*
 * Defines content entry id 20, of Personal type with SharedByServer sharing. It has one Hero
 * restriction, HeroHarmony01, with Shared accessibility.
 */
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

public class DownloadableContent20 : DownloadableContent
{
    public DownloadableContent20() : base(20u, DownloadableContent20.ReadOnlyName, 949080u, DownloadableContentType.Personal, true, DownloadableContentSharing.SharedByServer)
    {
        this.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroHarmony01", DownloadableContentAccessibility.Shared, false));
    }

    public override string Description
    {
        get
        {
            return "Harmonic Memories";
        }
    }

    internal const uint SteamAppId = 949080u;

    /// <summary>
    /// The name reads Update13 while the class id is 20 and Description gives another label. All
    /// three are independent literals.
    /// </summary>
    internal static readonly StaticString ReadOnlyName = new StaticString("Update13");
}
