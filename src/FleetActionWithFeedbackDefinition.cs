/*
 * Abstract base for over-time fleet actions that play a feedback. It holds three timings from XML:
 * the feedback duration, the delay before it and the delay after it. Each WithModifier property
 * divides its raw value by FleetAction.FleetSpeedMultiplier when that multiplier is positive, so a
 * 0.5 delay at multiplier 2 becomes 0.25. At a multiplier of 0 or below the raw value is used.
 */
using System.ComponentModel;
using System.Xml.Serialization;

public abstract class FleetActionWithFeedbackDefinition : FleetActionDefinition
{
    public FleetActionWithFeedbackDefinition()
    {
        // DefaultValue only tells the serializer which values may be omitted, so the constructor
        // sets the 0.5 defaults those attributes describe.
        this.FeedbackDelay = 0.5f;
        this.DelayAfterFeedback = 0.5f;
    }

    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Has no default, so it stays 0 when the XML omits it.
    /// </summary>
    [XmlAttribute("FeedbackDuration")]
    public float FeedbackDuration
    {
        get;
        private set;
    }

    public float FeedbackDurationWithModifier
    {
        get
        {
            float fleetSpeedMultiplier = FleetAction.FleetSpeedMultiplier;
            if (fleetSpeedMultiplier > 0f)
            {
                return this.FeedbackDuration / FleetAction.FleetSpeedMultiplier;
            }
            return this.FeedbackDuration;
        }
    }

    [DefaultValue(0.5f)]
    [XmlAttribute("FeedbackDelay")]
    public float FeedbackDelay
    {
        get;
        private set;
    }

    public float FeedbackDelayWithModifier
    {
        get
        {
            float fleetSpeedMultiplier = FleetAction.FleetSpeedMultiplier;
            if (fleetSpeedMultiplier > 0f)
            {
                return this.FeedbackDelay / FleetAction.FleetSpeedMultiplier;
            }
            return this.FeedbackDelay;
        }
    }

    [DefaultValue(0.5f)]
    [XmlAttribute("DelayAfterFeedback")]
    public float DelayAfterFeedback
    {
        get;
        private set;
    }

    public float DelayAfterFeedbackWithModifier
    {
        get
        {
            float fleetSpeedMultiplier = FleetAction.FleetSpeedMultiplier;
            if (fleetSpeedMultiplier > 0f)
            {
                return this.DelayAfterFeedback / FleetAction.FleetSpeedMultiplier;
            }
            return this.DelayAfterFeedback;
        }
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // The check uses the modified values, so it depends on the speed multiplier in effect at
        // load, and a negative total is only logged.
        if (this.FeedbackDurationWithModifier + this.FeedbackDelayWithModifier < 0f)
        {
            Cyrotor.Unity.Framework.Data.LogError("{0} '{1}' has an invalid duration.", new object[]
        {
            base.GetType(), 
            this.Name
        });
        }
    }
}
