using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Corale.Colore.Core;
using Corale.Colore.Razer.Keyboard;

/// <summary>
/// Keyboard lighting when the lighting SDK is there: the colour recorded for each key binding is
/// sent to the keyboard when its keys are updated, while the player has the lighting turned on.
/// </summary>
public class ChromaService : IChromaService
{
	private readonly Dictionary<Key, Color> recordedColors = new Dictionary<Key, Color>();

	private Color defaultChromaColor = Gui.ChromaColors.EndlessSpaceBlue;

	public event EventHandler DefaultChromaColorChanged;

	public bool SdkAvailable
	{
		get
		{
			return Chroma.SdkAvailable;
		}
	}

	public Color DefaultChromaColor
	{
		get
		{
			return this.defaultChromaColor;
		}
	}

	public IList<Color> EmpireChromaColors
	{
		get
		{
			return new List<Color>(Gui.GetVisibleEmpireChromaColors());
		}
	}

	public void UpdateDefaultChromaColor(Color color, bool refresh)
	{
		this.defaultChromaColor = color;
		if (refresh && this.DefaultChromaColorChanged != null)
		{
			this.DefaultChromaColorChanged(this, EventArgs.Empty);
		}
	}

	// A binding whose keys the keyboard has no key for is not lit.
	public void RecordChromaColorForInputBinding(Color color, InputBinding inputBinding)
	{
		Key key;
		if (inputBinding != null && inputBinding.PrimaryKeyCombination != null && Enum.TryParse<Key>(inputBinding.PrimaryKeyCombination.Keys, out key))
		{
			this.recordedColors[key] = color;
		}
	}

	public void UpdateChromaKeyboardKeys()
	{
		IGuiOptionsService guiOptionsService = Services.GetService<IGuiOptionsService>();
		if (!this.SdkAvailable || guiOptionsService == null || !guiOptionsService.EnableRazerChroma)
		{
			return;
		}
		foreach (KeyValuePair<Key, Color> recordedColor in this.recordedColors)
		{
			Chroma.Instance.Keyboard.SetKey(recordedColor.Key, recordedColor.Value);
		}
	}
}
