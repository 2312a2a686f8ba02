/*
 * Holds shared setting keys for galaxy size, galaxy shape and tutorial mode, plus the four
 * tutorial mode values, as StaticString fields assigned from string literals.
 */
namespace Cyrotor.Unity.Session
{
    using Cyrotor;

    public static class GameSettingsConstants
    {
        public static readonly StaticString GalaxySize = "GalaxySize";
        public static readonly StaticString GalaxyShape = "GalaxyShape";

        public static readonly StaticString TutorialMode = "TutorialMode";
        public static readonly StaticString TutorialNone = "None";
        public static readonly StaticString TutorialBeginner = "Beginner";
        public static readonly StaticString TutorialAdvanced = "Advanced";
        public static readonly StaticString TutorialExpert = "Expert";
    }
}
