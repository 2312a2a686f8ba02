using Cyrotor.Unity.Framework;

/// <summary>
/// Base of the definitions a technology can unlock (hulls, actions, hacking programs, recipe
/// slots...); they share one database so the unlocks of a technology can be listed.
/// </summary>
public class UnlockDatatableElement : DatatableElement
{
}
