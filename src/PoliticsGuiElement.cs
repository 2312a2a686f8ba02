/*
 * Politics GUI data holding a model path and an events string. It loads the model from Resources,
 * with a portrait preset collection as the fallback.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;
using UnityEngine;

public class PoliticsGuiElement : ExtendedGuiElement
{
	private static StaticString placeholderPath = "Prefabs/Gui/AnimatedPortrait/StandardPortraitPresetCollection";

	[XmlElement("ModelPath")]
	public string ModelPath
	{
		get;
		set;
	}

	[XmlElement("PoliticsAffectingEvents")]
	public string PoliticsAffectingEvents
	{
		get;
		set;
	}

	/// <summary>
	/// The path goes to Resources.Load without a null test. A failed load logs a warning and
	/// returns the placeholder, which can itself be null.
	/// </summary>
	public GameObject LoadModel()
	{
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
		GameObject gameObject = Resources.Load<GameObject>(PoliticsGuiElement.placeholderPath);
		if (gameObject == null)
		{
			Diagnostics.LogWarning("Placeholder Model failed to load with path: " + PoliticsGuiElement.placeholderPath);
		}
		return gameObject;
	}
}
