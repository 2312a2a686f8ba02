/*
 * Keeps a name-keyed map of constructibles: binding the services registers each element of the
 * constructible database, when there is one, then publishes the repository as a service; other
 * code can register or unregister more at any time.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Every constructible of the game, found by name: those of the constructible database and those registered.
/// </summary>
public class ConstructibleRepository : GameAncillary, IConstructibleRepositoryService
{
	private readonly Dictionary<StaticString, IConstructible> constructibles = new Dictionary<StaticString, IConstructible>();

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
		if (database != null)
		{
			foreach (ConstructibleElement constructibleElement in database.GetValues())
			{
				this.Register(constructibleElement);
			}
		}
		serviceContainer.AddService<IConstructibleRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IConstructibleRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public void Register(IConstructible constructible)
	{
		if (constructible != null && !StaticString.IsNullOrEmpty(constructible.Name))
		{
			// A second constructible with the same name replaces the first; null entries and empty
			// names are skipped.
			this.constructibles[constructible.Name] = constructible;
		}
	}

	public void Unregister(IConstructible constructible)
	{
		IConstructible registered;
		// Removes the entry only when it is this very instance, so unregistering a stale object
		// does not drop its replacement.
		if (constructible != null && this.constructibles.TryGetValue(constructible.Name, out registered) && registered == constructible)
		{
			this.constructibles.Remove(constructible.Name);
		}
	}

	public bool TryGetValue(StaticString constructibleName, out IConstructible constructible)
	{
		constructible = null;
		// An empty name returns false without a lookup, and the out value stays null whenever the
		// result is false.
		return !StaticString.IsNullOrEmpty(constructibleName) && this.constructibles.TryGetValue(constructibleName, out constructible);
	}
}
