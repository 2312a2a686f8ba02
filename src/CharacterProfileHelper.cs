/*
 * Generates character names by taking the first NameGeneratorDefinition in the database whose
 * prerequisites pass for the given context and passing it the shared Random. Both GUI element
 * lookups only log an error and return null.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;

public static class CharacterProfileHelper
{
    #region Constants
    public const string DefaultName = "Default";
    #endregion

    #region Methods
    public static string GenerateName(Empire empire, SimulationObject context)
    {
        var nameGeneratorDefinitions = Databases.GetDatabase<NameGeneratorDefinition>();
        foreach (var nameGeneratorDefinition in nameGeneratorDefinitions.GetValues())
        {
            // Database order decides which generator wins when several pass. If none pass, the
            // result is DefaultName.
            if (PrerequisiteHelper.CheckPrerequisites(context, nameGeneratorDefinition))
            {
                // Random must be set beforehand, because it goes straight to the generator, which
                // draws from it.
                return nameGeneratorDefinition.GenerateName(empire, context, CharacterProfileHelper.Random);
            }
        }

        return CharacterProfileHelper.DefaultName;
    }

    public static HeroGuiElement GetGuiElement(SimulationObject context)
    {
        Diagnostics.LogError("CharacterProfileHelper should no longer be used");
        return null;
    }

    public static HeroGuiElement GetGuiElement(StaticString name)
    {
        Diagnostics.LogError("CharacterProfileHelper should no longer be used");
        return null;
    }
    #endregion

    #region Properties
    public static Cyrotor.Utilities.Random Random { get; set; }
    #endregion

    #region Fields
    public static readonly StaticString DefaultSenatorGuiElement = new StaticString("SenatorDefault");
    #endregion
}
