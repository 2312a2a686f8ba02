/*
 * A GUI contract for managing garrisons. It keeps a garrison list and a selected subset, and
 * raises a collection-change event for the selection. It also offers fleet creation, scrapping,
 * selling and drag tracking for ship items.
 */
using System.Collections.Generic;
using UnityEngine;
using System.ComponentModel;

public interface IGuiGarrisonsHandler
{
	event CollectionChangeEventHandler SelectedGarrisonsCollectionChanged;

	List<Garrison> Garrisons
	{
		get;
	}

	List<Garrison> SelectedGarrisons
	{
		get;
	}

	void AddGarrison(Garrison garrison);

	void RemoveGarrison(Garrison garrison);

	void SelectGarrison(Garrison garrison);

	void UnselectGarrison(Garrison garrison);

	void SelectGarrisonRadioMode(Garrison garrison);

	void CreateFleet(List<Ship> ships);

	void CreateFleet(List<Ship> ships, Hero hero);

	void ScrapShips(List<Ship> ships);

	void SellShips(List<Ship> ships);

	void OnDragStarted(ShipItem shipItemDragInitiator);

	void OnDragCompleted();

	bool IsDragInProgress();
}
