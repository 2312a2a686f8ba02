/*
 * Hero GUI data holding a model resource path. It loads that model from Resources and falls back
 * to a portrait preset collection when the load fails.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;
using UnityEngine;

public class HeroGuiElement : GuiElement
{
	private static StaticString placeholderPath = "Prefabs/Gui/AnimatedPortrait/StandardPortraitPresetCollection";

	[XmlElement("ModelPath")]
	public string ModelPath
	{
		get;
		set;
	}

	/// <summary>
	/// Returns null for a null path. A failed load logs a warning and returns the placeholder,
	/// which is also null if that second load fails.
	/// </summary>
	public GameObject LoadModel()
	{
		if (this.ModelPath == null)
		{
			return null;
		}
		GameObject gameObject = Resources.Load<GameObject>(this.ModelPath);
		if (gameObject != null)
		{
			return gameObject;
		}
		Diagnostics.LogWarning("Model failed to load with path: " + this.ModelPath);
		return this.LoadPlaceholderModel();
	}

	public GameObject LoadPlaceholderModel()
	{
		GameObject gameObject = Resources.Load<GameObject>(HeroGuiElement.placeholderPath);
		if (gameObject == null)
		{
			Diagnostics.LogWarning("Placeholder Model failed to load with path: " + HeroGuiElement.placeholderPath);
		}
		return gameObject;
	}
}
