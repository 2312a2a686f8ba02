using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// A camera sequence played when a star system is shown (discovered, or as a ground battle
/// arena): where the galaxy camera stands relative to the system, and the planets transformed
/// during the sequence.
/// </summary>
public class SystemDiscoverySequenceDefinition : DatatableElement
{
	public static readonly StaticString CategoryGroundBattle = "GroundBattle";

	private List<StaticString> planetTransformations;

	[XmlIgnore]
	public StaticString Category { get; private set; }

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return (this.Category == null) ? null : this.Category.ToString();
		}

		set
		{
			this.Category = (value == null) ? null : new StaticString(value);
		}
	}

	/// <summary>
	/// Offset of the galaxy camera from the system's position.
	/// </summary>
	[XmlIgnore]
	public Vector3 GalaxyCameraPosition
	{
		get
		{
			return new Vector3(this.GalaxyCameraPositionX, this.GalaxyCameraPositionY, this.GalaxyCameraPositionZ);
		}
	}

	[XmlIgnore]
	public Vector3 GalaxyCameraEulerAngles
	{
		get
		{
			return new Vector3(this.GalaxyCameraPitch, this.GalaxyCameraYaw, this.GalaxyCameraRoll);
		}
	}

	[XmlAttribute("GalaxyCameraPositionX")]
	public float GalaxyCameraPositionX { get; set; }

	[XmlAttribute("GalaxyCameraPositionY")]
	public float GalaxyCameraPositionY { get; set; }

	[XmlAttribute("GalaxyCameraPositionZ")]
	public float GalaxyCameraPositionZ { get; set; }

	[XmlAttribute("GalaxyCameraPitch")]
	public float GalaxyCameraPitch { get; set; }

	[XmlAttribute("GalaxyCameraYaw")]
	public float GalaxyCameraYaw { get; set; }

	[XmlAttribute("GalaxyCameraRoll")]
	public float GalaxyCameraRoll { get; set; }

	[XmlElement("PlanetTransformation")]
	public string[] XmlSerializablePlanetTransformations { get; set; }

	/// <summary>
	/// Names of the planet transformations the sequence plays, in order.
	/// </summary>
	[XmlIgnore]
	public List<StaticString> PlanetTransformations
	{
		get
		{
			if (this.planetTransformations == null)
			{
				this.planetTransformations = new List<StaticString>();
				if (this.XmlSerializablePlanetTransformations != null)
				{
					for (int i = 0; i < this.XmlSerializablePlanetTransformations.Length; i++)
					{
						this.planetTransformations.Add(new StaticString(this.XmlSerializablePlanetTransformations[i]));
					}
				}
			}

			return this.planetTransformations;
		}
	}
}
