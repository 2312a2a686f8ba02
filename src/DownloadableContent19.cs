/*
 * Defines the content entry with id 19, Personal type, a true flag and SharedByServer sharing. It
 * adds no restrictions, so Restrictions stays as the base sets it.
 */
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

public class DownloadableContent19 : DownloadableContent
{
    public DownloadableContent19() : base(19u, DownloadableContent19.ReadOnlyName, 949081u, DownloadableContentType.Personal, true, DownloadableContentSharing.SharedByServer)
    {
    }

    public override string Description
    {
        get
        {
            return "Update 12";
        }
    }

    internal const uint SteamAppId = 949081u;

    internal static readonly StaticString ReadOnlyName = new StaticString("Update12");
}
