/*
 * Holds one row of a forced-truce breakdown: a title, a numeric value and a small icon. A row
 * comes either from an entity GUID paired with a value, resolved through the entity repository
 * service, or from a caller-supplied title and value shown with the war-point icon.
 */
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationForceTruceBreakdownData
{
	public string Title { get; private set; }

	public float Value { get; private set; }

	public Texture2D Icon { get; private set; }

	public NotificationForceTruceBreakdownData(Pair<GameEntityGUID, float> kvp)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity value;
		// If the GUID does not resolve, the constructor returns early and Title, Value and Icon
		// all stay at their defaults.
		if (!service.TryGetValue(kvp.First, out value))
		{
			return;
		}
		// Only entities that provide a localized name get a title and the star-system icon; other
		// entities get only the value.
		if (value is ILocalizedNameProvider)
		{
			ILocalizedNameProvider localizedNameProvider = value as ILocalizedNameProvider;
			Title = Gui.Localize("%NotificationForceTruceBreakdownSystemOccupationTitle", localizedNameProvider.LocalizedName);
			Icon = Gui.GetTexture("CategoryStarSystem", Gui.ImageSize.Small);
		}
		Value = kvp.Second;
	}

	public NotificationForceTruceBreakdownData(string title, float value)
	{
		Title = title;
		Value = value;
		Icon = Gui.GetTexture("WarPoint", Gui.ImageSize.Small);
	}
}
