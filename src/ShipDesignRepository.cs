/*
 * Keeps a list of ship designs and registers itself as the ship design repository service while
 * bound. It saves that list under ShipDesigns. On load, each saved design is also registered with
 * the game entity and constructible repositories. Register and Unregister raise
 * ShipDesignRepositoryChange only when the list actually changes. Lookups by GUID or by name scan
 * the list in order and return the first match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The ship designs of the game, found by GUID or by design name.
/// </summary>
public class ShipDesignRepository : GameAncillary, IShipDesignRepositoryService
{
	/// <summary>
	/// Holds each design at most once, because Register skips null and duplicates.
	/// </summary>
	private readonly List<ShipDesign> shipDesigns = new List<ShipDesign>();

	public event EventHandler<ShipDesignRepositoryChangeEventArgs> ShipDesignRepositoryChange;

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IShipDesignRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		// Removed before the base cleanup, which is the reverse order of BindServices.
		serviceContainer.RemoveService<IShipDesignRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		serializer.SerializeElement<ShipDesign>("ShipDesigns", this.shipDesigns, "ShipDesign");
	}

	// The saved designs are found by GUID like the other game entities, and built by name.
	public override IEnumerator Load(Archive archive)
	{
		yield return base.Load(archive);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		IConstructibleRepositoryService constructibleRepositoryService = Services.GetService<IConstructibleRepositoryService>();
		foreach (ShipDesign shipDesign in this.shipDesigns)
		{
			// Loaded designs are not passed through Register, so no change event is raised for
			// them.
			gameEntityRepositoryService.Register(shipDesign);
			constructibleRepositoryService.Register(shipDesign);
		}
	}

	public void Register(ShipDesign shipDesign)
	{
		if (shipDesign == null || this.shipDesigns.Contains(shipDesign))
		{
			return;
		}
		this.shipDesigns.Add(shipDesign);
		this.OnShipDesignRepositoryChange(ShipDesignRepositoryChangeAction.Add, shipDesign);
	}

	public void Unregister(ShipDesign shipDesign)
	{
		if (this.shipDesigns.Remove(shipDesign))
		{
			this.OnShipDesignRepositoryChange(ShipDesignRepositoryChangeAction.Remove, shipDesign);
		}
	}

	public bool TryGetValue(GameEntityGUID guid, out ShipDesign shipDesign)
	{
		// When nothing matches, this returns false and sets the design to null.
		shipDesign = this.shipDesigns.Find(design => design.GUID == guid);
		return shipDesign != null;
	}

	public bool TryGetValue(StaticString designName, out ShipDesign shipDesign)
	{
		shipDesign = this.shipDesigns.Find(design => design.Name == designName);
		return shipDesign != null;
	}

	public ReadOnlyCollection<ShipDesign> GetValues()
	{
		// This is a read-only view over the live list, not a copy, so it reflects later
		// registrations and removals.
		return this.shipDesigns.AsReadOnly();
	}

	public List<IConstructible> GetVisibleDesigns()
	{
		// A new list is built on each call, and hidden designs are left out.
		List<IConstructible> visibleDesigns = new List<IConstructible>();
		foreach (ShipDesign shipDesign in this.shipDesigns)
		{
			if (!shipDesign.Hidden)
			{
				visibleDesigns.Add(shipDesign);
			}
		}
		return visibleDesigns;
	}

	public void NotifyShipDesignUsageCountDecreased(ShipDesign shipDesign)
	{
		// A hidden design no ship uses any more has no reason to stay.
		if (shipDesign != null && shipDesign.Hidden && shipDesign.UsageCount <= 0)
		{
			this.Unregister(shipDesign);
		}
	}

	public IEnumerator<ShipDesign> GetEnumerator()
	{
		return this.shipDesigns.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	private void OnShipDesignRepositoryChange(ShipDesignRepositoryChangeAction action, ShipDesign shipDesign)
	{
		// When there are no subscribers, no event arguments are created.
		if (this.ShipDesignRepositoryChange != null)
		{
			this.ShipDesignRepositoryChange(this, new ShipDesignRepositoryChangeEventArgs(action, shipDesign));
		}
	}
}
