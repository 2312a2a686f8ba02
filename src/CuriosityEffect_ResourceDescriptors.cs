/*
 * Holds a set of simulation descriptors and, when applied to a planet, attaches them to that
 * planet's last resource deposit. The set is filled through AddDescriptor, or rebuilt on read from
 * a saved list of descriptor names looked up in the descriptor database. Names the database does
 * not contain are dropped without notice. ApplyEffect returns null in every case. It changes
 * nothing for controllers that are not planets, or for planets with no deposits.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class CuriosityEffect_ResourceDescriptors : CuriosityEffect
{
    /// <summary>
    /// Scratch list shared by all instances. It is cleared and refilled on every SerializeElements
    /// call, so it only ever holds the names from the latest call.
    /// </summary>
    static private List<StaticString> descriptorSerializationList = new List<StaticString>();

    private List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();

    public CuriosityEffect_ResourceDescriptors()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);        
        descriptorSerializationList.Clear();
        // On write the descriptor names are gathered for output. On read the list stays empty here
        // and SerializeElement fills it from the data.
        if (serializer.Mode == Serializer.SerializationMode.Write && this.descriptors != null)
        {
            for (int i = 0; i < this.descriptors.Count; i++)
            {
                descriptorSerializationList.Add(this.descriptors[i].Name);
            }
        }
        descriptorSerializationList = serializer.SerializeElement<StaticString>("Descriptors", descriptorSerializationList, "Descriptor");

        if(serializer.Mode == Serializer.SerializationMode.Read)
        {
            IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor simulationDescriptor = null;
            // Reading replaces any descriptors already held rather than appending to them.
            this.descriptors.Clear();
            for(int i = 0; i < descriptorSerializationList.Count; i++)
            {
                if(database != null && database.TryGetValue(descriptorSerializationList[i], out simulationDescriptor))
                {
                    this.descriptors.Add(simulationDescriptor);
                }
            }
        }
    }

    public void AddDescriptor(SimulationDescriptor descriptor)
    {
        // Duplicates are skipped, so adding the same descriptor twice keeps a single entry.
        if(!this.descriptors.Contains(descriptor))
        {
            this.descriptors.Add(descriptor);
        }
    }

    public void Release()
    {
        this.descriptors.Clear();
    }


    public override CuriosityEffectInfo ApplyEffect(Empire empire, ICuriosityController curiosityController, int applicationSeed)
    {
        var targetPlanet = curiosityController as Planet;
        if (targetPlanet == null)
        {
            return null;
        }

        if (targetPlanet.ResourceDeposits != null && targetPlanet.ResourceDeposits.Count > 0)
        {
            // Only the deposit at the highest index receives the descriptors; a planet with three
            // deposits gets them on index 2.
            targetPlanet.AddDesriptorsOnResourceDeposit(targetPlanet.ResourceDeposits[targetPlanet.ResourceDeposits.Count - 1], this.descriptors);
        }

        return null;
    }

    public override void Load()
    {
    }
}
