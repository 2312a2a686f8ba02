/*
 * Lets callers add and remove mouse cursor keys, each named by a static string.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IMouseCursorService : IService
{
	void AddKey(StaticString mouseCursorKey);

	void RemoveKey(StaticString mouseCursorKey);
}
