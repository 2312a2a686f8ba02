/*
 * Definition for timed hacking programs: an integer Duration in turns read from XML, no target
 * type, and a factory that creates a TimedHackingProgram.
 */
using System.Xml.Serialization;
using UnityEngine;

public class TimedHackingProgramDefinition : HackingProgramDefinition
{
    public TimedHackingProgramDefinition()
    {
    }

    /// <summary>
    /// Scaled by the initiator's game speed multiplier when the program starts.
    /// </summary>
    [XmlAttribute(AttributeName = "Duration", Type = typeof (int))]
    public int Duration { get; set; }

    public override HackingTargetType TargetType
    {
        get { return HackingTargetType.None; }
    }

    public override HackingProgram GenerateProgram(GameEntityGUID guid, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
    {
        return new TimedHackingProgram(guid, this, initiator, target, context);
    }
}
