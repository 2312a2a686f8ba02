/*
 * Builds a name from one of several weighted formats. A format is picked at random in proportion
 * to its Weight. Each $(list) token is then replaced by a random fragment from the
 * NameListDefinition of that name, and each %(variable) token by a fixed value. The chosen
 * format's comma-separated tags are added to the context, and prerequisites decide whether this
 * generator applies at all.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;

public class NameGeneratorDefinition : DatatableElement, IPrerequisiteProvider
{
    #region Constants
    /// <summary>
    /// Substring(2, Length - 3) strips the two-character prefix and the closing parenthesis, so
    /// "$(First)" yields "First". The same stripping applies to VariablePattern.
    /// </summary>
    private const string ListPattern = @"\$\(\w+\)";
    private const string VariablePattern = @"%\(\w+\)";
    #endregion

    #region Fields
    /// <summary>
    /// Running sum of all format weights, built on the first call and reused afterwards.
    /// </summary>
    private float totalWeight;
    #endregion

    #region Constructors
    public NameGeneratorDefinition()
    {
    }
    #endregion

    #region Properties
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
    [XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

    [XmlElement(Type = typeof(FormatDefinition), ElementName = "Format")]
    public FormatDefinition[] FormatDefinitions { get; protected set; }

    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            return this.XmlSerializablePrerequisites;
        }
    }
    #endregion

    #region Methods
    public string GenerateName(Empire empire, SimulationObject context, Cyrotor.Utilities.Random random)
    {
        var nameListDefinitions = Databases.GetDatabase<NameListDefinition>();
        // Here we can cache the cumulative weight once and for all.
        if (Math.Abs(this.totalWeight) < float.Epsilon)
        {
            // Each format stores the running total: weights 1, 3 and 2 give cumulated weights 1, 4
            // and 6.
            for (int i = 0; i < this.FormatDefinitions.Length; i++)
            {
                this.totalWeight += this.FormatDefinitions[i].Weight;
                this.FormatDefinitions[i].CumulatedWeight = this.totalWeight;
            }
        }

        FormatDefinition formatDefinition = null;

        // NextDouble is scaled by the total, and the first format whose cumulated weight exceeds
        // the result wins. With totals 1, 4 and 6, a roll of 3.2 selects the second format.
        float rand = (((float)random.NextDouble()) * this.totalWeight);
        for (int i = 0; i < this.FormatDefinitions.Length; i++)
        {
            if (rand < this.FormatDefinitions[i].CumulatedWeight)
            {
                formatDefinition = this.FormatDefinitions[i];
                break;
            }
        }

        var format = formatDefinition.Format;
        // Replace the Dollar matches by a name fragment from the corresponding list
        Regex regex = new Regex(ListPattern);
        // Matches are taken from the unmodified format while replacements go into format. Each
        // replacement touches only the first remaining occurrence, so two identical tokens get
        // separately drawn fragments.
        MatchCollection matches = regex.Matches(formatDefinition.Format);
        foreach (Match matchItem in matches)
        {
            string name = matchItem.Value.Substring(2, matchItem.Value.Length - 3);
            var nameList = nameListDefinitions.GetValue(name);
            // Picks a fragment by a random index below the list's length.
            string nameFragment = nameList.NameFragments[random.Next(nameList.NameFragments.Length)];
            Regex nextRegex = new Regex(Regex.Escape(matchItem.Value));
            format = nextRegex.Replace(format, nameFragment, 1);
        }

        // Replace the variable matches by the corresponding name
        regex = new Regex(VariablePattern);
        matches = regex.Matches(formatDefinition.Format);
        foreach (Match matchItem in matches)
        {
            string name = matchItem.Value.Substring(2, matchItem.Value.Length - 3);
            string fragment = string.Empty;
            // Only HomeStarSystem is recognized, and it becomes "UNKNOWN". Any other variable name
            // throws ArgumentOutOfRangeException.
            switch (name)
            {
                case "HomeStarSystem":
                    fragment = "UNKNOWN";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Regex nextRegex = new Regex(Regex.Escape(matchItem.Value));
            format = nextRegex.Replace(format, fragment, 1);
        }

        if (string.IsNullOrEmpty(formatDefinition.Tags) == false)
        {
            // Tags are split on commas without trimming, so "A, B" adds "A" and " B".
            string[] tags = formatDefinition.Tags.Split(new []{ ',' });
            foreach (string tag in tags)
            {
                context.Tags.AddTag(tag);
            }
        }

        return format;
    }
    #endregion

    #region Classes
    public class FormatDefinition
    {
        #region Constructors
        public FormatDefinition()
        {
        }
        #endregion

        #region Properties
        [XmlText(typeof(string))]
        public string Format { get; private set; }

        [XmlAttribute("Weight", typeof(float))]
        public float Weight { get; protected set; }

        [XmlAttribute("Tags", typeof(string))]
        public string Tags { get; private set; }

        /// <summary>
        /// Filled in by GenerateName, not read from XML.
        /// </summary>
        [XmlIgnore]
        public float CumulatedWeight { get; set; }
        #endregion
    }
    #endregion
}
