// The game's definition of a hero class mastery (a database element read by name).
using Cyrotor.Unity.Framework;

public class HeroMasteryDefinition : DatatableElement
{
}
