/*
 * Bit flags for saving; SaveInTempFolder writes to the temporary directory.
 */
using System;

[Flags]
public enum GameSaveOptions
{
	None = 0,
	SaveInTempFolder = 1
}
