/*
 * Holds one honor threshold read from XML, with a name, Min and Max bounds, and simulation
 * descriptor references that are turned into descriptors when read. CheckEmpire gets the empire's
 * DepartmentOfTheTreasury and finds the threshold with the given name in the treasury's current
 * threshold set. It reads the empire's honor stock and compares it with that threshold's MinValue
 * in the direction checkType picks. On a failed comparison it records a failure flag.
 * GetDescriptors yields the resolved descriptors one at a time.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class HonorThresholdDefinition : IDescriptorEffectProvider
{
	public enum HonorCheckType
	{
		OverMinValue,
		UnderMinValue
	}

	private Cyrotor.Unity.Simulation.SimulationDescriptor[] descriptors;

	[XmlIgnore]
	public Cyrotor.StaticString DefaultClass
	{
		get;
		private set;
	}

	[XmlIgnore]
	public Cyrotor.Unity.Simulation.SimulationDescriptor[] Descriptors
	{
		get
		{
			// The backing field is passed by ref so the helper can fill it from the XML references
			// and hand back the resulting array.
			return Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlIgnore]
	public Cyrotor.StaticString Name
	{
		get;
		protected set;
	}

	[XmlIgnore]
	public int Index
	{
		get;
		set;
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlAttribute("MinValue")]
	public int MinValue
	{
		get;
		set;
	}

	[XmlAttribute("MaxValue")]
	public int MaxValue
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(Cyrotor.Unity.Simulation.SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences
	{
		get;
		set;
	}

	public static bool CheckEmpire(Empire empire, Cyrotor.StaticString honorThresholdName, HonorThresholdDefinition.HonorCheckType checkType, List<FailureInfo> failureInfos = null)
	{
		DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
		HonorThresholdDefinition currentHonorThreshold = agency.CurrentHonorThreshold;
		HonorThresholdSetDefinition currentHonorThresholdSet = agency.CurrentHonorThresholdSet;
		bool result;
		// Any missing piece gives false, and no failure flag is added. currentHonorThreshold is
		// only checked for null here; the comparison uses the threshold found by name.
		if (currentHonorThresholdSet == null || currentHonorThresholdSet.HonorThresholdDefinitions.Length == 0 || currentHonorThreshold == null)
		{
			result = false;
		}
		else
		{
			HonorThresholdDefinition matchingThreshold = null;
			for (int i = 0; i < currentHonorThresholdSet.HonorThresholdDefinitions.Length; i++)
			{
				HonorThresholdDefinition candidateThreshold = currentHonorThresholdSet.HonorThresholdDefinitions[i];
				// The first definition with a matching name wins, and any later duplicates are
				// never reached. If no name matches, the result is false with no flag.
				if (candidateThreshold.Name == honorThresholdName)
				{
					matchingThreshold = candidateThreshold;
					break;
				}
			}
			if (matchingThreshold == null)
			{
				result = false;
			}
			else
			{
				float honorStock;
				// If the honor stock cannot be read, the result is false and failureInfos is left
				// untouched.
				if (!agency.TryGetResourceStockValue(empire, DepartmentOfTheTreasury.Resources.EmpireHonor, out honorStock, false))
				{
					result = false;
				}
				else
				{
					switch (checkType)
					{
					// The stock must be at least MinValue. For example, with MinValue 50, a stock
					// of 40 adds NotEnoughHonor and returns false, while a stock of 50 passes.
					case HonorThresholdDefinition.HonorCheckType.OverMinValue:
						if (matchingThreshold.MinValue > honorStock)
						{
							FailureInfo.Add(FailureFlags.NotEnoughHonor, failureInfos);
							return false;
						}
						break;
					// The stock must not exceed MinValue. For example, with MinValue 50, a stock
					// of 60 adds TooMuchHonor and returns false, while a stock of 50 passes.
					case HonorThresholdDefinition.HonorCheckType.UnderMinValue:
						if (matchingThreshold.MinValue < honorStock)
						{
							FailureInfo.Add(FailureFlags.TooMuchHonor, failureInfos);
							return false;
						}
						break;
					}
					result = true;
				}
			}
		}
		return result;
	}

	public IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
	{
		// Descriptors is read again on each pass, so each step goes back through the resolving
		// getter.
		int index = 0;
		while (index < this.Descriptors.Length)
		{
			yield return this.Descriptors[index];
			index++;
		}
		yield break;
	}
}
