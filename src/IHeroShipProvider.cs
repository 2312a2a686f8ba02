/*
 * Supplies a ship title and a ship image chosen by a string size.
 */
using UnityEngine;

public interface IHeroShipProvider
{
	string ShipTitle
	{
		get;
	}

	Texture2D GetShipImage(string size);
}
