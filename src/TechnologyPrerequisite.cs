/*
 * A prerequisite that is met through a descriptor found on the empire's research object. It passes
 * the descriptor reference, inversion and flags to its base class. It overrides DescriptorPath
 * with a fixed path ending in ClassEmpire/ClassResearch, so the validity check looks at that
 * research object.
 */
using System.ComponentModel;
using System.Xml.Serialization;

public class TechnologyPrerequisite : PathValidityPrerequisite
{
    private static readonly string TechnologyPath = ".../ClassEmpire/ClassResearch";

    /// <summary>
    /// Constructor.
    /// </summary>
    public TechnologyPrerequisite()
    {
    }

    public TechnologyPrerequisite(string descriptorReference, bool unlockHidden, bool inverted, params string[] flags)
        : base(descriptorReference, inverted, flags)
    {
        // This constructor also keeps the reference as PrerequisiteContent, which the
        // parameterless constructor used for XML loading does not set.
        this.PrerequisiteContent = descriptorReference;
        this.UnlockHidden = unlockHidden;
    }

    /// <summary>
    /// Only stored in the code shown; it is false when the attribute is absent.
    /// </summary>
    [DefaultValue(false)]
    [XmlAttribute]
    public bool UnlockHidden { get; private set; }

    /// <summary>
    /// Gets the descriptor path.
    /// </summary>
    [XmlIgnore]
    protected override string DescriptorPath
    {
        get
        {
            return TechnologyPrerequisite.TechnologyPath;
        }
    }
}
