/*
 * Declares one title label field for a GUI row and has no logic.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class AnomalyLine : GuiBehaviour
{
	public AgePrimitiveLabel Title;
}
