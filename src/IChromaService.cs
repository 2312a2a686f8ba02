/*
 * Service for keyboard lighting colors. It reports whether the lighting SDK is available and keeps
 * a default color, whose change raises an event. It also holds per-empire colors and colors
 * recorded for input bindings, and refreshes the colors of the keyboard keys on request.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;

public interface IChromaService : IService
{
	event EventHandler DefaultChromaColorChanged;

	bool SdkAvailable { get; }

	Corale.Colore.Core.Color DefaultChromaColor { get; }

	IList<Corale.Colore.Core.Color> EmpireChromaColors { get; }

	void UpdateDefaultChromaColor(Corale.Colore.Core.Color color, bool refresh);

	void RecordChromaColorForInputBinding(Corale.Colore.Core.Color color, InputBinding inputBinding);

	void UpdateChromaKeyboardKeys();
}
