/*
 * A tradable item as shown in the interface: name, title, color, quantity, unit price and a
 * Tendancy figure, an image by size, and a total price for a given quantity and currency.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public interface IGuiTradable
{
	StaticString Name
	{
		get;
	}

	string Title
	{
		get;
	}

	Color Color
	{
		get;
	}

	int Quantity
	{
		get;
	}

	float UnitPrice
	{
		get;
	}

	float Tendancy
	{
		get;
	}

	float GetTotalPrice(int quantity, StaticString currency);

	Texture2D GetImage(StaticString size);

}
