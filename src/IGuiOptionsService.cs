/*
 * Declares the interface-settings service as a set of get/set properties. Each property carries an
 * option attribute that sets its control kind (drop list, slider or toggle), its Priority and
 * usually its Latent flag, and OptionChanged carries OptionChangedEventArgs to listeners. Priority
 * values rise in declaration order, from 11 up to 100.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

public interface IGuiOptionsService : IService
{
	event EventHandler<OptionChangedEventArgs> OptionChanged;

	/// <summary>
	/// The choices come from one comma-separated string, here four entries.
	/// </summary>
	[OptionTypeDropList("UserInterfaceSize", "Adaptive,Custom,Sd,Hd", Priority = 11, Latent = false)]
	string UserInterfaceSize
	{
		get;
		set;
	}

	/// <summary>
	/// The range 0.5 to 1 in steps of 0.05 gives 11 settable values. This is the only option here
	/// with Latent = true, and its constraint attribute names a check on UserInterfaceSize.
	/// </summary>
	[OptionTypeSlider("CustomInterfaceScale", Priority = 15, MinValue = 0.5f, MaxValue = 1f, Default = 1f, Increment = 0.05f, Latent = true)]
	[OptionTypeConstrained("CheckUserInterfaceSize")]
	float CustomInterfaceScale
	{
		get;
		set;
	}

	[OptionTypeEmpireColorPaletteDropList("EmpireColorPalette", Priority = 20, Latent = false)]
	string EmpireColorPalette
	{
		get;
		set;
	}

	[OptionTypeSlider("TooltipDisplayDelay", Priority = 30, MinValue = 0f, MaxValue = 1f, Default = 0.3f, Increment = 0.05f, Latent = false)]
	float TooltipDisplayDelay
	{
		get;
		set;
	}

	[OptionTypeDropList("TooltipDetail", "Compact,Progressive,Full", Priority = 40, Latent = false)]
	string TooltipDetail
	{
		get;
		set;
	}

	[OptionTypeSlider("ProgressiveTooltipDelay", Priority = 50, MinValue = 0f, MaxValue = 5f, Default = 3f, Increment = 0.1f, Latent = false)]
	float ProgressiveTooltipDelay
	{
		get;
		set;
	}

	[OptionTypeToggle("DisplayResearchKey", Priority = 60, Latent = false)]
	bool DisplayResearchKey
	{
		get;
		set;
	}

	[OptionTypeToggle("ExpandSystemPanels", Priority = 70, Latent = false)]
	bool ExpandSystemPanels
	{
		get;
		set;
	}

	[OptionTypeToggle("ExpandFleetPanels", Priority = 80, Latent = false)]
	bool ExpandFleetPanels
	{
		get;
		set;
	}

	/// <summary>
	/// Unlike the other options, it sets Default = true and leaves Latent unset.
	/// </summary>
	[OptionTypeToggle("DisplayRealTimeClock", Priority = 90, Default = true)]
	bool DisplayRealTimeClock
	{
		get;
		set;
	}

	/// <summary>
	/// Carries a constraint whose name refers to the DisplayRealTimeClock toggle above.
	/// </summary>
	[OptionTypeDropList("RealTimeClockFormat", "Default,12h,24h", Priority = 91, Latent = false)]
	[OptionTypeConstrained("CheckDisplayRealTimeClock")]
	string RealTimeClockFormat
	{
		get;
		set;
	}

	[OptionTypeToggle("EnableRazerChroma", Priority = 100, Latent = false)]
	bool EnableRazerChroma
	{
		get;
		set;
	}
}
