/*
 * Exposes the name of a skill tree as a StaticString.
 */
using Cyrotor;

public interface ISkillTreeNameProvider
{
	StaticString SkillTreeName { get; }
}
