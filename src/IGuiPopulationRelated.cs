/*
 * A read-only display contract: title, description, a full title with two optional flags (both
 * true by default), an image chosen by size, and a count.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public interface IGuiPopulationRelated
{
	string Title
	{
		get;
	}

	string Description
	{
		get;
	}

	string GetFullTitle(bool iconPrefix = true, bool trailingSpace = true);

	Texture2D GetImage(StaticString imageSize);

	int GetCount();
}
