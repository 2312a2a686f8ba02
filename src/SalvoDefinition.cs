/*
 * Holds a citadel salvo's data as read from XML. Its descriptor references are resolved on demand
 * into simulation descriptors, and it has a list of projectile variants, each guarded by
 * prerequisites. GetProjectilePrefabName tests the variants in document order against a
 * prerequisite context and falls back to the default prefab name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// What a citadel weapon fires: the descriptors its salvos carry, and the projectile they are shown
/// as (the first one whose prerequisites the firing module meets, else the default one).
/// </summary>
public class SalvoDefinition : DatatableElement, IDescriptorEffectProvider
{
	private SimulationDescriptor[] descriptors;

	/// <summary>
	/// Starts with no variants, so when the XML gives none, GetProjectilePrefabName returns the
	/// default.
	/// </summary>
	public SalvoDefinition()
	{
		this.Projectiles = new SalvoDefinition.Projectile[0];
	}

	public StaticString DefaultClass
	{
		get
		{
			return "ClassCitadelSalvo";
		}
	}

	[XmlAttribute("DefaultProjectilePrefab")]
	public string DefaultProjectilePrefabName { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] DescriptorReferences { get; set; }

	[XmlElement("Projectile")]
	public SalvoDefinition.Projectile[] Projectiles { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Resolved once and cached; when nothing resolves, an empty array is returned rather than
		// null.
		if (this.descriptors == null)
		{
			SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.DescriptorReferences, ref this.descriptors);
		}

		return this.descriptors ?? new SimulationDescriptor[0];
	}

	public string GetProjectilePrefabName(PrerequisiteContext context)
	{
		if (this.Projectiles != null)
		{
			for (int i = 0; i < this.Projectiles.Length; i++)
			{
				// The first match wins, so more specific variants must come earlier in the XML.
				if (PrerequisiteHelper.CheckPrerequisites(context, this.Projectiles[i]))
				{
					return this.Projectiles[i].PrefabName;
				}
			}
		}

		return this.DefaultProjectilePrefabName;
	}

	public class Projectile : IPrerequisiteProvider
	{
		[XmlAttribute("Prefab")]
		public string PrefabName { get; set; }

		[XmlElement("Prerequisite")]
		public Prerequisite[] Prerequisites { get; set; }
	}
}
