/// <summary>
/// How a droplist picks its entry: a random draw weighted by the entries' weights (Default), or
/// the first entry whose turn limit the game has not passed (TurnProgression).
/// </summary>
public enum DroplistSelector
{
	Default,
	TurnProgression
}
