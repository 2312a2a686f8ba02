/*
 * Ship event that records a specialization type.
 */
using Cyrotor.Unity.Game;
using System;

public class EventJuggernautSpecialized : EventOnShip
{

	public SpecializationType Type { get; private set; }

	public EventJuggernautSpecialized(Empire empire, Ship ship, SpecializationType type)
		: base(empire, ship)
	{
		this.Type = type;
	}

	public enum SpecializationType
	{
		None = 0,
		/// <summary>
		/// These are numbered implicitly after None = 0, so Obliterator is 1, Battleship is 2 and
		/// Citadel is 3.
		/// </summary>
		Obliterator,
		Battleship,
		Citadel
	}
}
