/*
 * Data-table element listing weighted outcomes of a star's destruction. Pick rolls a seeded random
 * number and returns the destination star type of the option the roll falls into.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;
using Cyrotor.Utilities;

public class StarDestructionDefinition : DatatableElement
{
    public StarDestructionDefinition()
    { }

    [XmlElement("StarDestruction")]
    public StarDestructionOption[] StarDestructionOptions { get; private set; }

    /// <summary>
    /// The same seed gives the same pick. The roll is reduced by each weight in order until it
    /// reaches zero or below. Example: weights {30, 70} with roll 45 give 45 - 30 = 15, then 15 -
    /// 70 = -55, so the second option is picked. If the weights run out first, StaticString.Empty
    /// is returned.
    /// </summary>
    public StaticString Pick(int seed)
    {
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(seed);
        int rollPick = random.Next(100);

        for (int i = 0; i < this.StarDestructionOptions.Length; i++)
        {
            rollPick -= this.StarDestructionOptions[i].Weight;
            if (rollPick <= 0)
            {
                return this.StarDestructionOptions[i].DestinationStarType;
            }
        }

        return StaticString.Empty;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.StarDestructionOptions == null)
        {
            Data.LogError("{0} {1} has no StarDestructionOptions", this.GetType(), this.Name);
        }
        else
        {
            int totalWeight = 0;
            for (int i = 0; i < this.StarDestructionOptions.Length; i++)
            {
                totalWeight += this.StarDestructionOptions[i].Weight;
            }
            // A total other than 100 is only logged, not corrected.
            if (totalWeight != 100)
            {
                Data.LogError("{0} {1}'s StarDestructionOptions total weight isn't 100", this.GetType(), this.Name);
            }
        }
    }

    public class StarDestructionOption
    {
        public StarDestructionOption()
        { }

        [XmlAttribute]
        public int Weight { get; private set; }

        [XmlIgnore]
        public StaticString DestinationStarType { get; private set; }

        /// <summary>
        /// Exposes DestinationStarType as a plain string for XML, and the setter converts the
        /// string back to StaticString.
        /// </summary>
        [XmlAttribute("DestinationStarType")]
        public string XmlSerializableDestinationStarType
        {
            get
            {
                return (string)this.DestinationStarType;
            }
            private set
            {
                this.DestinationStarType = value;
            }
        }
    }
}
