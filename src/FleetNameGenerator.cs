/*
 * Builds fleet names from a mapping definition: one title chosen at random, adjectives taken in
 * turn within it, and a digit from 0 to 9 that advances after each full pass over the adjectives.
 * FindFleetNameMappingDefinition picks the definition by faction and falls back to "Default". The
 * running position is kept in Settings, which is serialized together with a database reference to
 * the definition.
 */
#region

using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

#endregion

public class FleetNameGenerator : ISerializable
{
    public static readonly StaticString AffinityMappingPirates = "AffinityMappingMinorFactionPirates";
    private static readonly StaticString ReadOnlyDefaultDefinition = "Default";
    /// <summary>
    /// The digit wraps at 10, so the localization keys range from "%FleetNameDigit0" to
    /// "%FleetNameDigit9".
    /// </summary>
    private const int FleetNameDigitModulo = 10;
    private Settings settings;
    private FleetNameMappingDefinition definition;

    /// <summary>
    /// Settings starts with TitleIndex at -1, which forces a random title on the first call.
    /// </summary>
    public FleetNameGenerator(FleetNameMappingDefinition definition)
    {
        if (definition == null)
        {
            throw new ArgumentNullException("definition");
        }

        this.definition = definition;
        this.settings = new Settings();
    }

    // ReSharper disable once UnusedMember.Local
    private FleetNameGenerator()
    {
    }

    /// <summary>
    /// A faction with a null AffinityMapping goes straight to "Default". The pirate faction uses
    /// the pirate key, and any other faction uses its mapping's name. A missed key falls back to
    /// "Default", and null is returned only when "Default" is missing too.
    /// </summary>
    public static FleetNameMappingDefinition FindFleetNameMappingDefinition(Faction faction)
    {
        IDatabase<FleetNameMappingDefinition> database = Databases.GetDatabase<FleetNameMappingDefinition>();

        FleetNameMappingDefinition definition = null;

        if (faction.AffinityMapping == null)
        {
            if (!database.TryGetValue(ReadOnlyDefaultDefinition, out definition))
            {
                Gui.LogError("AffinityMapping is null (save compatibility). No default definition either.");
                return null;
            }
            
            Gui.LogWarning("AffinityMapping is null (save compatibility). Fallbacked to default definition.");
            return definition;
        }

        // The pirate check comes after the null check, so a pirate faction with a null mapping
        // also gets "Default".
        StaticString key = faction.Name == Faction.PirateFaction ? AffinityMappingPirates : faction.AffinityMapping.Name;
        
        if (!database.TryGetValue(key, out definition))
        {
            if (!database.TryGetValue(ReadOnlyDefaultDefinition, out definition))
            {
                Gui.LogError("No FleetNameMappingDefinition matching '{0}'. No default definition either.", faction.AffinityMapping.Name);
                return null;
            }

            Gui.LogWarning("No FleetNameMappingDefinition matching '{0}'. Fallbacked to default definition.", faction.AffinityMapping.Name);
            return definition;
        }

        return definition;
    }


    public Result GenerateFleetName()
    {
        // Pick a random title if we're starting from scratch
        if (this.settings.TitleIndex < 0 || this.settings.TitleIndex >= this.definition.FleetNameTitles.Length)
        {
            // Seeded from the clock ticks cast to int. Once set, TitleIndex stays in range, so the
            // title is chosen only once.
            Cyrotor.Utilities.Random rnd = new Cyrotor.Utilities.Random((int)DateTime.Now.Ticks);
            this.settings.TitleIndex = rnd.Next(this.definition.FleetNameTitles.Length);
        }

        Result result;
        // The digit is captured before the indices advance, so the result reflects the state
        // before this call.
        result.DigitIndex = this.settings.DigitIndex;

        var title = this.definition.FleetNameTitles[this.settings.TitleIndex];

        // Sanitize
        if (this.settings.AdjectiveIndex < 0 || this.settings.AdjectiveIndex > title.FleetNameAdjectives.Length)
        {
            throw new IndexOutOfRangeException();
        }

        var adjective = title.FleetNameAdjectives[this.settings.AdjectiveIndex];
        result.TitleLocalizationKey = title.LocalizationKey;
        result.AdjectiveLocalizationKey = adjective.LocalizationKey;

        // With 3 adjectives, calls 1 to 3 use adjectives 0, 1 and 2 with digit 0. The index then
        // wraps to 0 and the digit becomes 1. Names repeat after 3 × 10 = 30 calls.
        ++this.settings.AdjectiveIndex;
        this.settings.AdjectiveIndex %= title.FleetNameAdjectives.Length;
        if (this.settings.AdjectiveIndex == 0)
        {
            ++this.settings.DigitIndex;
            // Increment digit after one full loop
            this.settings.DigitIndex %= FleetNameDigitModulo;
        }

        return result;
    }

    public string GenerateLocalizedFleetName()
    {
        var result = this.GenerateFleetName();

        // "%FleetNameFormat" receives the localized digit, adjective and title, in that order.
        string fleetName = Gui.Localize("%FleetNameFormat", 
            Gui.Localize("%FleetNameDigit" + result.DigitIndex), 
            Gui.Localize(result.AdjectiveLocalizationKey), 
            Gui.Localize(result.TitleLocalizationKey));
        return fleetName;
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The definition is written through a database surrogate, and the result is assigned back,
        // so loading restores the definition from the database.
        var surrogate = new DatabaseElementSerializer<FleetNameMappingDefinition>(this.definition, Databases.GetDatabase<FleetNameMappingDefinition>());
        this.definition = (FleetNameMappingDefinition)serializer.SerializeElement("Definition", surrogate);
        this.settings = serializer.SerializeElement("Settings", this.settings);
    }

    public struct Result
    {
        public int DigitIndex;
        public StaticString TitleLocalizationKey;
        public StaticString AdjectiveLocalizationKey;

        public Result(int digitIndex, StaticString titleLocalizationKey, StaticString adjectiveLocalizationKey)
        {
            this.DigitIndex = digitIndex;
            this.TitleLocalizationKey = titleLocalizationKey;
            this.AdjectiveLocalizationKey = adjectiveLocalizationKey;
        }
    }

    public class Settings : ISerializable
    {
        public int DigitIndex;
        public int TitleIndex;
        public int AdjectiveIndex;

        public Settings()
        {
            this.DigitIndex = 0;
            // -1 is out of range, which makes GenerateFleetName pick a random title.
            this.TitleIndex = -1;
            this.AdjectiveIndex = 0;
        }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.DigitIndex = serializer.SerializeAttribute("DigitIndex", this.DigitIndex);
            this.TitleIndex = serializer.SerializeAttribute("TitleIndex", this.TitleIndex);
            this.AdjectiveIndex = serializer.SerializeAttribute("AdjectiveIndex", this.AdjectiveIndex);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }
    }
}
