/*
 * Bit flags for connection progress; values combine, and Zero means none are set.
 */
using System;

[Flags]
public enum GameClientConnectionFlags
{
	Zero = 0,
	PendingConnection = 1,
	DownloadGameRequestReceived = 2,
	DownloadGameRequestAcknowledged = 4
}
