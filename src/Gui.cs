/*
 * Static helpers for the game's interface: colours and inline colour tags, number and cost text
 * with affordability colouring, failure messages, service and player-empire accessors, skinned
 * textures, save/load gating, localization and sound. The service accessors look their service up
 * on each access and do not cache it, so callers can get null before a service is registered. Cost
 * text is built from DepartmentOfTheTreasury production costs, shaped by GetFinalCostString, and
 * recoloured through ColorizeText when the treasury reports that an instant transfer is not
 * possible. The two MergeCosts overloads share one static dictionary that each call clears.
 * Methods marked Conditional lose their call sites, argument expressions included, unless
 * ENABLE_DIAGNOSTICS or UNITY_EDITOR is defined.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using AgeAudio;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Unity.Input;

public static class Gui
{
	/// <summary>
	/// Passed to every Cyrotor.Diagnostics call in this class, so all messages logged from here
	/// share one diagnostics flag.
	/// </summary>
	private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.xData;

	/// <summary>
	/// Color.clear marks "not loaded yet". If the resolved colour is itself fully transparent
	/// black, the lookup runs again on every access.
	/// </summary>
	public static Color ColorPositiveGreen
	{
		get
		{
			if (colorPositiveGreenCache == Color.clear)
			{
				colorPositiveGreenCache = GetColor((StaticString)"ColorPositiveGreen", false);
			}

			return colorPositiveGreenCache;
		}
	}

	/// <summary>
	/// Uses the same Color.clear sentinel as ColorPositiveGreen, with its own cache field.
	/// </summary>
	public static Color ColorNegativeRed
	{
		get
		{
			if (colorNegativeRedCache == Color.clear)
			{
				colorNegativeRedCache = GetColor((StaticString)"ColorNegativeRed", false);
			}

			return colorNegativeRedCache;
		}
	}

	/// <summary>
	/// An iterator, so nothing is read until the result is enumerated. Each enumeration re-reads
	/// the palette selected in the GUI options. A missing options service or palette yields an
	/// empty sequence.
	/// </summary>
	public static IEnumerable<Color> GetVisibleEmpireColors()
	{
		var databaseService = Databases.GetDatabase<Palette>(true);
		var guiOptionsService = Services.GetService<IGuiOptionsService>();
		if (guiOptionsService != null)
		{
			Palette palette = databaseService.GetValue(guiOptionsService.EmpireColorPalette);
			if (palette != null)
			{
				for (int i = 0; i < palette.Colors.Length; i++)
				{
					// A colour with no tag array is treated as visible, and only the "Hidden" tag
					// excludes one. Palette order is kept.
					if (palette.Colors[i].Tags == null || !palette.Colors[i].Tags.Contains("Hidden"))
					{
						yield return palette.Colors[i].ToColor();
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Same filtering as GetVisibleEmpireColors, but the palette comes from the PaletteChroma
	/// database and each entry becomes a Corale.Colore colour.
	/// </summary>
	public static IEnumerable<Corale.Colore.Core.Color> GetVisibleEmpireChromaColors()
	{
		var databaseService = Databases.GetDatabase<PaletteChroma>(true);
		var guiOptionsService = Services.GetService<IGuiOptionsService>();
		if (guiOptionsService != null)
		{
			Palette palette = databaseService.GetValue(guiOptionsService.EmpireColorPalette);
			int i = 0;
			if (palette != null)
			{
				while (i < palette.Colors.Length)
				{
					var colorInfo = palette.Colors[i];
					if (colorInfo.Tags == null || !colorInfo.Tags.Contains("Hidden"))
					{
						// Builds the chroma colour from the Red, Green and Blue fields of the
						// entry's colour, with no alpha.
						yield return new Corale.Colore.Core.Color(colorInfo.Color.Red, colorInfo.Color.Green, colorInfo.Color.Blue);
					}
					i++;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Returns the first palette entry whose Name matches exactly. The palette database is taken
	/// from Services here, not from Databases as in the two methods above.
	/// </summary>
	public static Color GetPaletteColor(string name)
	{
		var databaseService = Services.GetService<IDatabase<Palette>>();
		var guiOptionsService = Services.GetService<IGuiOptionsService>();
		if (guiOptionsService != null)
		{
			Palette palette = databaseService.GetValue(guiOptionsService.EmpireColorPalette);
			if (palette != null)
			{
				for (int i = 0; i < palette.Colors.Length; i++)
				{
					if (palette.Colors[i].Name == name)
					{
						return palette.Colors[i].ToColor();
					}
				}
			}
		}
		// Any miss lands here: no options service, no palette, or no matching name. The warning is
		// dropped in builds without the diagnostics symbols, but the white fallback is always
		// returned.
		LogWarning("Couldn't find the color {0} in the palette.", name);
		return Color.white;
	}

	public static Color GetColor(Cyrotor.StaticString extendedGuiElementName, bool silent = false)
	{
		return Cyrotor.Unity.Gui.Gui.GetColor(extendedGuiElementName, silent);
	}

	/// <summary>
	/// Blends linearly from the strong colour at position 0 to the weak colour at position
	/// gradientSize - 1. For example, with a size of 5, position 2 gives t = 2 / 4 = 0.5, halfway
	/// between the two. Color.Lerp clamps t to 0..1, so positions past either end give the end
	/// colour.
	/// </summary>
	public static Color GetColorGradient(int positionInGradient, int gradientSize, Cyrotor.StaticString strongColorName, Cyrotor.StaticString weakColorName)
	{
		// A one-step gradient would divide by zero in the lerp factor, so it returns the strong
		// colour directly.
		if (gradientSize == 1)
		{
			return GetColor(strongColorName);
		}

		return Color.Lerp(GetColor(strongColorName), GetColor(weakColorName), (float)positionInGradient / (gradientSize - 1));
	}

	public static Color ChangeAlpha(Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}

	/// <summary>
	/// Maps 0..255 channels to Unity's 0..1 range. For example, (255, 128, 0, 255) becomes (1,
	/// 0.502, 0, 1).
	/// </summary>
	public static Color ColorFrom255Based(int r, int g, int b, int a)
	{
		return new Color(r/255f, g/255f, b/255f, a/255f);
	}

	public static string ColorizeText(string text, Color color)
	{
		// do we have any visible alpha?
		if (color.a > 0f)
		{
			// Writes the tag "#RRGGBB#" in upper-case hex, then the text, then "#REVERT#". Alpha
			// is left out. For example, (1, 0.5, 0) gives 255, 127 and 0, so the result is
			// "#FF7F00#text#REVERT#". Channels are not clamped, so they must stay in 0..1 to keep
			// the tag eight characters long, which DecolorizeText depends on.
			return string.Format("#{1:X2}{2:X2}{3:X2}#{0}#REVERT#",
				text, 
				(int)(color.r * 255), 
				(int)(color.g * 255), 
				(int)(color.b * 255)
			);
		}
		return text;
	}

	/// <summary>
	/// colorFormat is inserted as the opening tag, and RevertString closes it.
	/// </summary>
	public static string ColorizeText(string text, string colorFormat)
	{
		return string.Format("{1}{0}{2}", text, colorFormat, RevertString);
	}

	/// <summary>
	/// Uses the same tag text as VariableColorString.
	/// </summary>
	public static string HighlightText(string text)
	{
		return ColorizeText(text, "#E3BDAC#");
	}

	/// <summary>
	/// Removes every eight-character run that starts and ends with '#'. That covers "#RRGGBB#" tags
	/// and "#REVERT#", which is also eight characters. For example, "#A1B2C3#Hi#REVERT#" loses its
	/// first tag at index 0; a second scan from 0 finds '#' at index 2 and removes "#REVERT#",
	/// leaving "Hi".
	/// </summary>
	public static string DecolorizeText(string text)
	{
		int i = 0;
		while (true)
		{
			i = text.IndexOf('#', i);
			if (i == -1)
			{
				break;
			}
			// A '#' with fewer than eight characters left cannot open a tag, and neither can any
			// later '#', so the scan stops there.
			int tagEnd = i + 8;
			if (text.Length < tagEnd)
			{
				break;
			}
			if (text[tagEnd - 1] != '#')
			{
				// Not a tag: the scan moves one character past this '#' and keeps going.
				i++;
			}
			else
			{
				// i is not advanced after a removal, because the text that follows has shifted to
				// position i and may start with another tag.
				text = text.Remove(i, 8);
			}
		}

		return text;
	}

	/// <summary>
	/// Rewrites the RGB of the TintColor values at indices 2 through 5 and keeps each value's own
	/// alpha. Nothing happens if the set has no TintColor item for that component.
	/// </summary>
	public static void OverrideTintColorRGB(AgeModifierSet modifierSet, string targetComponentName, float r, float g, float b)
	{
		AgeModifierItem modifierItem;
		if (modifierSet.TryGetModifierItem(targetComponentName, "TintColor", out modifierItem))
		{
			// Each value is read before it is overwritten, so only its alpha is carried over.
			// OverrideTintColorRGBAtRank uses its rank directly as the value index, with no offset
			// of 2.
			var colorRank0 = (Color)modifierItem.GetValue(2);
			modifierItem.SetValue(2, new Color(r, g, b, colorRank0.a));
			var colorRank1 = (Color)modifierItem.GetValue(3);
			modifierItem.SetValue(3, new Color(r, g, b, colorRank1.a));
			var colorRank2 = (Color)modifierItem.GetValue(4);
			modifierItem.SetValue(4, new Color(r, g, b, colorRank2.a));
			var colorRank3 = (Color)modifierItem.GetValue(5);
			modifierItem.SetValue(5, new Color(r, g, b, colorRank3.a));
		}
	}

	/// <summary>
	/// Same RGB-over-existing-alpha rewrite, but for a single value index given by rank.
	/// </summary>
	public static void OverrideTintColorRGBAtRank(AgeModifierSet modifierSet, string targetComponentName, float r, float g, float b, int rank)
	{
		AgeModifierItem modifierItem;
		if (modifierSet.TryGetModifierItem(targetComponentName, "TintColor", out modifierItem))
		{
			var colorRank = (Color)modifierItem.GetValue(rank);
			modifierItem.SetValue(rank, new Color(r, g, b, colorRank.a));
		}
	}

	/// <summary>
	/// Writes Unity rich-text markup instead of the "#RRGGBB#" tags used by ColorizeText.
	/// </summary>
	public static string ColorizeText_UnityGUI(string text, Color color)
	{
		color *= 1.33f; // Since unity interpret the color from its srgb space to its linear space you have to convert the color. value * 1.33f is working and add less calculation
		// Each channel is scaled by 255 and clamped to 0..255 before the hex is written. For
		// example, r = 0.6 becomes 0.798 after the multiply, then 203.49, truncated to 203, which
		// is "CB". Without the clamp, brightened channels above 1 would produce three-digit hex.
		return string.Format("<color=#{1:X2}{2:X2}{3:X2}>{0}</color>",
			text,
			(int)Mathf.Clamp(color.r * 255, 0, 255),
			(int)Mathf.Clamp(color.g * 255, 0, 255),
			(int)Mathf.Clamp(color.b * 255, 0, 255)
		);
	}

	/// <summary>
	/// Because of the Conditional attributes, every Assert and AssertNotNull call, with its
	/// arguments, is dropped in builds that define neither ENABLE_DIAGNOSTICS nor UNITY_EDITOR.
	/// Code must not rely on side effects inside those arguments.
	/// </summary>
	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void Assert(bool condition)
	{
		if (!condition)
		{
			StackTrace stackTrace = new StackTrace(1, true);
		}
	}

	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void Assert(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, true);
	}

	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void Assert(bool condition, string format, params object[] args)
	{
		if (!condition)
		{
			StackTrace stackTrace = new StackTrace(1, true);
		}
	}

	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void AssertNotNull(object objectReference)
	{
		if (objectReference == null)
		{
			StackTrace stackTrace = new StackTrace(1, true);
		}
	}

	/// <summary>
	/// StackTrace(1, true) skips this method's own frame, so the logged trace starts at the caller
	/// and includes file and line information.
	/// </summary>
	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void Log(string msg)
	{
		StackTrace stackTrace = new StackTrace(1, true);
		Cyrotor.Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, msg, stackTrace.GetFrames());
	}

	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void Log(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, true);
		// The format string goes through string.Format, so literal braces in it must be doubled or
		// the call throws.
		Cyrotor.Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames());
	}

	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void LogError(string message)
	{
		StackTrace stackTrace = new StackTrace(1, true);
		Cyrotor.Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, message, stackTrace.GetFrames());
	}

	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void LogError(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, true);
		Cyrotor.Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames());
	}

	/// <summary>
	/// Unlike the other log methods, this one builds no stack trace here and passes the exception
	/// on as is.
	/// </summary>
	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void LogException(Exception exception)
	{
		Cyrotor.Diagnostics.LogException(DiagnosticsFlags, exception);
	}

	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void LogWarning(string msg)
	{
		StackTrace stackTrace = new StackTrace(1, true);
		Cyrotor.Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, msg, stackTrace.GetFrames());
	}

	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void LogWarning(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, true);
		Cyrotor.Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames());
	}

	/// <summary>
	/// Logs only while the GUI service exists and has DebugMode on, and adds the "[Debug] " prefix.
	/// Without the diagnostics symbols, the call is dropped whatever the mode.
	/// </summary>
	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void LogDebug(string format, params object[] args)
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		if (guiService != null && guiService.DebugMode)
		{
			StackTrace stackTrace = new StackTrace(1, true);
			Cyrotor.Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, "[Debug] " + string.Format(format, args), stackTrace.GetFrames());
		}
	}

	/// <summary>
	/// Same gating as LogDebug, with a "[Profiling] " prefix. The profiling methods below report
	/// through it.
	/// </summary>
	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void LogProfiling(string format, params object[] args)
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		if (guiService != null && guiService.DebugMode)
		{
			StackTrace stackTrace = new StackTrace(1, true);
			Cyrotor.Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, "[Profiling] " + string.Format(format, args), stackTrace.GetFrames());
		}
	}

	/// <summary>
	/// Creates a stopwatch under the identifier in the shared static table. StopProfiling is the
	/// only method that removes it, so every start needs a matching stop before the identifier can
	/// be used again.
	/// </summary>
	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void StartProfiling(string identifier, bool startNow = true)
	{
		// The identifier becomes part of a format string, so an identifier containing '{' or '}'
		// makes string.Format throw.
		LogProfiling(identifier + " - Begin");
		// A duplicate identifier leaves the running stopwatch as it is. Its timing is not reset.
		if (!stopwatchesByIdentifiers.ContainsKey(identifier))
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatchesByIdentifiers.Add(identifier, stopwatch);

			// With startNow false, the stopwatch exists but does not count until ResumeProfiling
			// starts it.
			if (startNow)
			{
				stopwatch.Start();
			}
		}
		else
		{
			LogWarning("Trying to start a profiling using an identifier that already exists.");
		}
	}

	/// <summary>
	/// Stops the stopwatch and logs its total elapsed milliseconds, including any time before
	/// pauses. It then forgets the identifier.
	/// </summary>
	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void StopProfiling(string identifier)
	{
		Stopwatch stopwatch;
		if (stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
		{
			stopwatch.Stop();
			LogProfiling(identifier + " - End ({0} ms)", stopwatch.ElapsedMilliseconds);
			// Removing the entry lets StartProfiling reuse the identifier later without a
			// duplicate warning.
			stopwatchesByIdentifiers.Remove(identifier);
		}
		else
		{
			LogWarning("Trying to stop a profiling using an identifier that doesn't exist.");
		}
	}

	/// <summary>
	/// Stops the clock but keeps the entry, so ResumeProfiling continues the same running total.
	/// </summary>
	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void PauseProfiling(string identifier)
	{
		Stopwatch stopwatch;
		if (stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
		{
			stopwatch.Stop();
		}
		else
		{
			LogWarning("Trying to pause a profiling using an identifier that doesn't exist.");
		}
	}

	/// <summary>
	/// Stopwatch.Start resumes from the accumulated elapsed time rather than resetting it. Calling
	/// it on a running stopwatch has no effect.
	/// </summary>
	[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
	public static void ResumeProfiling(string identifier)
	{
		Stopwatch stopwatch;
		if (stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
		{
			stopwatch.Start();
		}
		else
		{
			LogWarning("Trying to resume a profiling using an identifier that doesn't exist.");
		}
	}

	/// <summary>
	/// Has the event-handler signature for coroutine exceptions. It is not Conditional, so it
	/// forwards the exception in every build.
	/// </summary>
	public static void CoroutineExceptionCb(object sender, CoroutineExceptionEventArgs e)
	{
		Cyrotor.Diagnostics.LogException(DiagnosticsFlags, e.Exception);
	}

	/// <summary>
	/// Rounds at the requested decimal place, then, when handleHighAmount is set, shortens large
	/// values into thousands or millions through the localized formats.
	/// </summary>
	public static string FormatAmount(float amount, bool handleHighAmount = true, Gui.Rounding rounding = Gui.Rounding.Floor, bool signed = false, int decimals = 0)
	{
		string text = string.Empty;
		float exp = Mathf.Pow(10f, decimals);
		// Scaling by 10^decimals before rounding makes the rounding apply at that decimal place.
		// For example, 2.37 with one decimal and Floor becomes 23.7, then 23, then 2.3 after the
		// division below.
		amount *= Mathf.Pow(10f, decimals);
		// Rounding.None has no case here, so the scaled value passes through unchanged.
		switch (rounding)
		{
			case Gui.Rounding.Floor:
				amount = Mathf.Floor(amount);
				break;
			case Gui.Rounding.Ceil:
				amount = Mathf.Ceil(amount);
				break;
			case Gui.Rounding.Round:
				amount = Mathf.Round(amount);
				break;
			case Gui.Rounding.MidAwayFromZero:
				// Differs from Round on exact halves: Mathf.Round sends 2.5 to 2 (nearest even),
				// while this case sends it to 3.
				amount = (float)System.Math.Round(amount, System.MidpointRounding.AwayFromZero);
				break;
		}

		amount /= exp;

		// Thresholds: below 1000 is printed as is; below 10000 as thousands with one decimal;
		// below 999999 as thousands with none; below 10000000 as millions with one decimal;
		// anything above as millions with none. For example, 1234 becomes %HighFidsiFormat filled
		// with 1.234 at one decimal.
		if (handleHighAmount)
		{
			// Negative amounts always take this branch, however large their magnitude.
			if (amount < 1000f)
			{
				text = amount.ToString(decimals, false, signed);
			}
			else if (amount < 10000f)
			{
				text = Localize("%HighFidsiFormat", (amount * 0.001f).ToString(1, false, signed));
			}
			else if (amount < 999999f)
			{
				text = Localize("%HighFidsiFormat", (amount * 0.001f).ToString(0, false, signed));
			}
			else if (amount < 10000000f)
			{
				text = Localize("%VeryHighFidsiFormat", (amount * 0.000001f).ToString(1, false, signed));
			}
			else
			{
				text = Localize("%VeryHighFidsiFormat", (amount * 0.000001f).ToString(0, false, signed));
			}
		}
		else
		{
			text = amount.ToString(decimals, false, signed);
		}

		return text;
	}

	/// <summary>
	/// Older boolean form: true means Floor, false means Round. It always uses zero decimals.
	/// </summary>
	public static string FormatAmount(float amount, bool handleHighAmount, bool floor, bool signed)
	{
		return FormatAmount(amount, handleHighAmount, floor ? Gui.Rounding.Floor : Gui.Rounding.Round, signed, 0);
	}

	/// <summary>
	/// Builds one text entry per non-zero cost, with bonuses applied through
	/// GetProductionCostWithBonus. Entries are separated by two spaces. Instant costs the treasury
	/// cannot cover are recoloured.
	/// </summary>
	public static string FormatCosts(ICostProvider costProvider, ICostResolutionContext costResolutionContext, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = null, ICost[] costs = null, float multiplier = 1f, List<float> multipliers = null, Gui.Rounding rounding = Gui.Rounding.None)
	{
		// When no explicit costs are passed, costProvider must be non-null because its Costs are
		// read.
		if (costs == null)
		{
			costs = costProvider.Costs;
		}
		if (costs == null)
		{
			return string.Empty;
		}
		// A missing context produces visible magenta placeholder text instead of an exception.
		if (costResolutionContext == null)
		{
			return ColorizeText("(missing context)", Color.magenta);
		}
		// Replaces a null variable array with an empty one, so the treasury always receives a
		// non-null array.
		if (interpreterVariables == null)
		{
			interpreterVariables = new KeyValuePair<Cyrotor.StaticString, object>[0];
		}
		DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
		Assert(agency != null);
		string str = string.Empty;
		for (int i = 0; i < costs.Length; i++)
		{
			ICost cost = costs[i];
			// The global multiplier applies to every cost.
			float costAmount = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, interpreterVariables) * multiplier;
			// Per-cost multipliers match costs by index. Costs beyond the end of the list get only
			// the global multiplier.
			if (multipliers != null && i < multipliers.Count)
			{
				costAmount *= multipliers[i];
			}
			// Costs that come out at zero after the multipliers are left out completely, including
			// the separator.
			if (Math.Abs(costAmount) < float.Epsilon)
			{
				continue;
			}
			if (!string.IsNullOrEmpty(str))
			{
				str += "  ";
			}
			string formatedCostString = GetFinalCostString(costAmount, cost.ResourceName, rounding);
			// The cost is tested as a negative transfer: the treasury is asked whether the stock
			// can give up costAmount of this resource. transferCost is passed by ref, so the call
			// may change it.
			float transferCost = -costAmount;
			// Colorize in red the cost that can't be afforded.
			if (cost.Instant || cost.InstantOnCompletion)
			{
				// Only instant costs and costs paid on completion are checked. Other costs never
				// get the unaffordable colour.
				if (!agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferCost))
				{
					formatedCostString = Gui.ColorizeText(formatedCostString, Gui.GetColor((StaticString)"UnaffordableCost"));
				}
			}
			str += formatedCostString;
		}

		return str;
	}

	/// <summary>
	/// Sums costs that share a resource name and both instant flags, with bonuses applied. The
	/// returned dictionary is the shared static buffer: the next MergeCosts call clears it, so
	/// callers must copy it first if they need to keep it.
	/// </summary>
	public static Dictionary<CostProperties, float> MergeCosts(ICostProvider costProvider, ICostResolutionContext costResolutionContext, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = null)
	{
		// Cleared even when the early conditions fail, so a null provider cost list or a null
		// context returns an empty dictionary.
		mergeCostDictionnary.Clear();
		if (costProvider.Costs != null && costResolutionContext != null)
		{
			if (interpreterVariables == null)
			{
				interpreterVariables = new KeyValuePair<Cyrotor.StaticString, object>[0];
			}
			DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
			Assert(agency != null);
			for (int i = 0; i < costProvider.Costs.Length; i++)
			{
				ICost cost = costProvider.Costs[i];
				// The zero check happens per cost, before merging. Opposite costs can therefore
				// sum to zero and still show up as an entry.
				float cost_value = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, interpreterVariables);
				if (Math.Abs(cost_value) < float.Epsilon)
				{
					continue;
				}
				// For example, two instant costs of 10 and 5 for the same resource merge into one
				// entry of 15, while an instant and a non-instant cost for that resource stay
				// separate.
				CostProperties costProperties = new CostProperties(cost);
				if (mergeCostDictionnary.ContainsKey(costProperties))
				{
					mergeCostDictionnary[costProperties] += cost_value;
				}
				else
				{
					mergeCostDictionnary.Add(costProperties, cost_value);
				}
			}
		}
		return mergeCostDictionnary;
	}

	/// <summary>
	/// Same merge as the provider overload, except each cost goes through GetProductionCost with no
	/// provider, so provider-specific bonuses are not applied.
	/// </summary>
	public static Dictionary<CostProperties, float> MergeCosts(IEnumerable<ICost> costs, ICostResolutionContext costResolutionContext, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = null)
	{
		mergeCostDictionnary.Clear();
		if(costs != null && costResolutionContext != null)
		{
			if (interpreterVariables == null)
			{
				interpreterVariables = new KeyValuePair<Cyrotor.StaticString, object>[0];
			}
			DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
			Assert(agency != null);

			foreach(var cost in costs)
			{
				float cost_value = DepartmentOfTheTreasury.GetProductionCost(costResolutionContext, cost, interpreterVariables);
				if (Math.Abs(cost_value) < float.Epsilon)
				{
					continue;
				}
				CostProperties costProperties = new CostProperties(cost);
				if (mergeCostDictionnary.ContainsKey(costProperties))
				{
					mergeCostDictionnary[costProperties] += cost_value;
				}
				else
				{
					mergeCostDictionnary.Add(costProperties, cost_value);
				}
			}
		}
		return mergeCostDictionnary;
	}

	/// <summary>
	/// Merges the costs first, then formats one entry per merged key in the dictionary's
	/// enumeration order.
	/// </summary>
	public static string MergeAndFormatCosts(IEnumerable<ICost> costs, ICostResolutionContext costResolutionContext, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = null, Gui.Rounding rounding = Gui.Rounding.None, bool colorizedOutput = true)
	{
		if (costs == null)
		{
			return string.Empty;
		}
		if (costResolutionContext == null)
		{
			return ColorizeText("(missing context)", Color.magenta);
		}

		// The return value is not used, because MergeCosts fills mergeCostDictionnary, which the
		// loop reads directly.
		MergeCosts(costs, costResolutionContext, interpreterVariables);

		DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
		string str = string.Empty;
		foreach (var costInfos in mergeCostDictionnary)
		{
			if (!string.IsNullOrEmpty(str))
			{
				str += "  ";
			}
			var cost = costInfos.Key;
			var value = costInfos.Value;
			// colorizedOutput only affects how the resource symbol is coloured. The unaffordable
			// recolouring below applies either way.
			string formatedCostString = GetFinalCostString(value, cost.ResourceName, rounding, colorizedOutput);
			float transferCost = -value;
			// Colorize in red the cost that can't be afforded.
			if (cost.Instant || cost.InstantOnCompletion)
			{
				if (!agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferCost))
				{
					formatedCostString = Gui.ColorizeText(formatedCostString, Gui.GetColor((StaticString)"UnaffordableCost"));
				}
			}
			str += formatedCostString;
		}

		return str;
	}

	/// <summary>
	/// Provider-based merge and format. Unlike the overload above, it skips GetFinalCostString.
	/// </summary>
	public static string MergeAndFormatCosts(ICostProvider costProvider, ICostResolutionContext costResolutionContext, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = null)
	{
		if (costProvider.Costs == null)
		{
			return string.Empty;
		}
		if (costResolutionContext == null)
		{
			return ColorizeText("(missing context)", Color.magenta);
		}

		MergeCosts(costProvider, costResolutionContext, interpreterVariables);

		DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
		string str = string.Empty;
		foreach (var costInfos in mergeCostDictionnary)
		{
			if (!string.IsNullOrEmpty(str))
			{
				str += "  ";
			}
			var cost = costInfos.Key;
			var value = costInfos.Value;
			// No rounding mode and no infinity handling here. It uses a plain space where
			// GetFinalCostString uses a non-breaking one.
			string formatedCostString = value.ToString(0, false, false) + " " + Gui.GetSymbolString(cost.ResourceName, true);
			float transferCost = -value;
			// Colorize in red the cost that can't be afforded.
			if (cost.Instant || cost.InstantOnCompletion)
			{
				if (!agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferCost))
				{
					formatedCostString = Gui.ColorizeText(formatedCostString, Gui.GetColor((StaticString)"UnaffordableCost"));
				}
			}
			str += formatedCostString;
		}

		return str;
	}

	/// <summary>
	/// Each cost is formatted on its own by FormatCost, so costs for the same resource are not
	/// merged.
	/// </summary>
	public static string FormatCosts(ICost[] costs, ICostResolutionContext costResolutionContext, InterpreterContext interpreterContext = null, Gui.Rounding rounding = Gui.Rounding.None)
	{
		if (costs == null)
		{
			return string.Empty;
		}
		if (costResolutionContext == null)
		{
			return ColorizeText("(missing context)", Color.magenta);
		}
		string str = string.Empty;
		for (int i = 0; i < costs.Length; i++)
		{
			if (!string.IsNullOrEmpty(str))
			{
				str += "  ";
			}
			// The two-space separator is added before every cost after the first.
			str += FormatCost(costs[i], costResolutionContext, interpreterContext, true, rounding);
		}
		return str;
	}

	/// <summary>
	/// List version of the array overload above, with the same behaviour.
	/// </summary>
	public static string FormatCosts(List<ICost> costs, ICostResolutionContext costResolutionContext, InterpreterContext interpreterContext = null, Gui.Rounding rounding = Gui.Rounding.None)
	{
		if (costs == null)
		{
			return string.Empty;
		}
		if (costResolutionContext == null)
		{
			return ColorizeText("(missing context)", Color.magenta);
		}
		string str = string.Empty;
		for (int i = 0; i < costs.Count; i++)
		{
			if (!string.IsNullOrEmpty(str))
			{
				str += "  ";
			}
			str += FormatCost(costs[i], costResolutionContext, interpreterContext, true, rounding);
		}
		return str;
	}

	/// <summary>
	/// Formats one cost with its treasury-computed amount. Null context gives placeholder text, or
	/// empty text when colorizedOutput is off. A zero amount gives empty text.
	/// </summary>
	public static string FormatCost(ICost cost, ICostResolutionContext costResolutionContext, InterpreterContext interpreterContext = null, bool colorizedOutput = true, Gui.Rounding rounding = Gui.Rounding.None)
	{
		if (costResolutionContext == null)
		{
			if (colorizedOutput)
			{
				return ColorizeText("(missing context)", Color.magenta);
			}
			return string.Empty;
		}
		if (cost == null)
		{
			// A null cost is reported with an explicit exception whose message names the argument.
			throw new NullReferenceException("cost");
		}
		// The interpreter context, when given, selects the GetProductionCost overload that
		// evaluates the cost with it.
		float finalCost = ((interpreterContext == null) ? DepartmentOfTheTreasury.GetProductionCost(costResolutionContext, cost) : DepartmentOfTheTreasury.GetProductionCost(costResolutionContext, cost, interpreterContext));
		if (Math.Abs(finalCost) < float.Epsilon)
		{
			return string.Empty;
		}
		string str = GetFinalCostString(finalCost, cost.ResourceName, rounding, colorizedOutput);
		// Colorize in red the cost that can't be afforded.
		if (colorizedOutput)
		{
			if (cost.Instant || cost.InstantOnCompletion)
			{
				float transferCost = -finalCost;
				// The empire is checked only on this path. Plain output and costs that are not
				// instant never touch it.
				if (costResolutionContext.Empire == null)
				{
					LogError("The empire of the CostResolutionContext is null");
					return string.Empty;
				}
				DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
				Assert(agency != null);
				if (!agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferCost))
				{
					str = Gui.ColorizeText(str, Gui.GetColor((StaticString)"UnaffordableCost"));
				}
			}
		}
		return str;
	}

	/// <summary>
	/// Applies the rounding mode, then appends the resource symbol after a non-breaking space, so
	/// the number and its symbol stay on one line.
	/// </summary>
	public static string GetFinalCostString(float finalCost, Cyrotor.StaticString resourceName, Rounding rounding, bool colorizedOutput = true)
	{
		string costString = string.Empty;
			// For infinite value
		if (float.IsPositiveInfinity(finalCost) || float.IsNegativeInfinity(finalCost))
		{
			// Infinite costs show the localized infinity title followed directly by the symbol.
			// The symbol is always coloured here, whatever colorizedOutput says.
			costString = Localize(InfiniteString) + Gui.GetSymbolString(resourceName, true);
		}
		else
		{
			float value;
			// For example, 12.4 becomes 13 with Ceil, 12 with Floor and 12 with Round.
			switch(rounding)
			{
				case Gui.Rounding.Ceil:
					value = Mathf.Ceil(finalCost);
					break;
				case Gui.Rounding.Floor:
					value = Mathf.Floor(finalCost);
					break;
				case Gui.Rounding.Round:
					value = Mathf.Round(finalCost);
					break;
				case Gui.Rounding.None:
				// MidAwayFromZero has no case here, so it takes this unrounded path.
				default:
					value = finalCost;
					break;
			}
			// Only the value passed in was rounded above. The text formatting that follows uses
			// zero decimals.
			costString = value.ToString(0, false, false) + InsecableSpace + Gui.GetSymbolString(resourceName, colorizedOutput);
		}
		return costString;
	}

	/// <summary>
	/// Ignorable or missing failures show only the localized base description, with no failure
	/// line.
	/// </summary>
	public static string FormatFailureInfo(string baseDescription, FailureInfo failureInfo, Rounding rounding = Rounding.None)
	{
		if (failureInfo == null || failureInfo.IsIgnorable)
		{
			return Localize(baseDescription);
		}
		return FormatFailure(baseDescription, (string)failureInfo.Flag, failureInfo.Parameter, failureInfo.CostResolutionContext, null, rounding);
	}

	public static string FormatFailureInfos(List<FailureInfo> failureInfos, Rounding rounding = Rounding.None)
	{
		return FormatFailureInfos(string.Empty, failureInfos, rounding);
	}

	/// <summary>
	/// Only the first non-ignorable failure is turned into text. The rest are not shown.
	/// </summary>
	public static string FormatFailureInfos(string baseDescription, List<FailureInfo> failureInfos, Rounding rounding = Rounding.None)
	{
		// A null list returns the base description as it is, not localized, unlike the
		// all-ignorable case at the end.
		if(failureInfos == null)
		{
			return baseDescription;
		}
		for (int i = 0; i < failureInfos.Count; i++)
		{
			FailureInfo failureInfo = failureInfos[i];
			if (failureInfo.IsIgnorable && failureInfos.Count > 0)
			{
				continue;
			}
			return FormatFailure(baseDescription, (string)failureInfo.Flag, failureInfo.Parameter, failureInfo.CostResolutionContext, null, rounding);
		}
		return Localize(baseDescription);
	}

	/// <summary>
	/// Same first-non-ignorable rule as the List overload. The collection must be non-null, since
	/// its Count is read in every build.
	/// </summary>
	public static string FormatFailureInfos(string baseDescription, ReadOnlyCollection<FailureInfo> failureInfos, Rounding rounding = Rounding.None)
	{
		AssertNotNull(failureInfos);
		for (int i = 0; i < failureInfos.Count; i++)
		{
			FailureInfo failureInfo = failureInfos[i];
			if(failureInfo.IsIgnorable && failureInfos.Count > 0)
			{
				continue;
			}
			return FormatFailure(baseDescription, (string)failureInfo.Flag, failureInfo.Parameter, failureInfo.CostResolutionContext, null, rounding);
		}
		return Localize(baseDescription);
	}

	/// <summary>
	/// Builds the base description, a blank line, and then a failure sentence from the localization
	/// key "%Failure" + flag + "Description" filled with the parameter. The failure sentence is
	/// wrapped in the failure colour tag and closed with RevertString.
	/// </summary>
	public static string FormatFailure(string baseDescription, string failureFlag, object failureParameter = null, ICostResolutionContext costResolutionContext = null, Cyrotor.Unity.Framework.InterpreterContext interpreterContext = null, Rounding rounding = Rounding.None)
	{
		string baseDescriptionLocalized = baseDescription;
		// Only strings that start with '%' are treated as keys. Other base text passes through
		// untouched.
		if(IsLocalizationKey(baseDescriptionLocalized))
		{
			baseDescriptionLocalized = Localize(baseDescription);
		}
		if(string.IsNullOrEmpty(failureFlag))
		{
			return baseDescriptionLocalized;
		}
		string message = string.Empty;
		// Tests the raw input, so a non-empty base description is followed by a blank line even if
		// it localizes to empty text.
		if (!string.IsNullOrEmpty(baseDescription))
		{
			message = baseDescriptionLocalized + "\n\n";
		}
		message += "#E73C3C#";
		// For example, a flag "X" reads the key "%FailureXDescription".
		string baseKey = "%Failure" + failureFlag + "Description";
		if (failureParameter == null)
		{
			message += Localize(baseKey);
		}
		else if (failureParameter is float)
		{
			float value = (float)failureParameter;
			string text = value.ToString(0, false, false);
			message += Localize(baseKey, text);
		}
		else
		{
			string text = failureParameter.ToString();
			ICost[] costs = failureParameter as ICost[];
			if (costs != null)
			{
				// RevertString closes the failure colour before the cost text, which carries its
				// own tags, and the failure tag is reopened afterwards so the rest of the sentence
				// keeps its colour.
				message += Localize(baseKey, RevertString + FormatCosts(costs, costResolutionContext, interpreterContext, rounding) + "#E73C3C#");
			}
			else
			{
				// A parameter that resolves to technologies is replaced by their titles, each in
				// the variable colour and followed by the failure tag again.
				List<Cyrotor.StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(text);
				if (technologyNamesByDescriptor != null && technologyNamesByDescriptor.Count > 0)
				{
					if (technologyNamesByDescriptor.Count == 1)
					{
						text = VariableColorString + Localize(GetTitle(technologyNamesByDescriptor[0])) + "#E73C3C#";
					}
					else
					{
						text = string.Empty;
						for (int i = 0; i < technologyNamesByDescriptor.Count; i++)
						{
							string techTitle = Localize(GetTitle(technologyNamesByDescriptor[i]));
							// Technologies sharing a title are listed once. The check is a
							// substring test against the text built so far.
							if (text.Contains(techTitle))
							{
								continue;
							}
							if (text != string.Empty)
							{
								text = text + " " + Localize("%Or") + " ";
							}
							text = text + VariableColorString + Localize(GetTitle(technologyNamesByDescriptor[i])) + "#E73C3C#";
						}
					}
				}
				else
				{
					// Otherwise the parameter is tried as a GuiElement name, then as a
					// localization key, and is used raw if neither works.
					GuiElement nameGuiElement = GetGuiElement(text);
					if (nameGuiElement != null)
					{
						text = Localize(nameGuiElement.Title);
					}
					else if (IsLocalizationKey(text))
					{
						text = Localize(text);
					}
				}
				message += Localize(baseKey, text);
			}
		}
		message += RevertString;
		return message;
	}

	/// <summary>
	/// Resets the button, then looks for a MustHaveTechnology failure whose technology
	/// prerequisites the player already meets. The first one found is attached to the button's hint
	/// component, and the button is updated.
	/// </summary>
	public static void FormatButtonHint(AgeTransform button, List<FailureInfo> failureInfos, bool manualFade = true, AgeTooltip customTooltip = null)
	{
		if (button != null)
		{
			// Alpha and the hint are reset on every call, so a button no longer blocked by a
			// technology goes back to plain display.
			button.Alpha = 1f;
			GuiButtonHint component = button.GetComponent<GuiButtonHint>();
			if (component != null)
			{
				component.GuiTechnology = null;
			}
			// failureInfos must be non-null, because Count is read without a check.
			if (failureInfos.Count > 0)
			{
				for (int i = 0; i < failureInfos.Count; i++)
				{
					FailureInfo failureInfo = failureInfos[i];
					if (!failureInfo.IsIgnorable && failureInfo.Flag == FailureFlags.MustHaveTechnology)
					{
						string text = failureInfo.Parameter.ToString();
						List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(text);
						for (int j = 0; j < technologyNamesByDescriptor.Count; j++)
						{
							GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(technologyNamesByDescriptor[j]);
							// Uses ConstructionFlags.Discard when checking the player empire
							// against the technology's prerequisites. The first technology that
							// passes wins.
							if (PrerequisiteHelper.CheckPrerequisites(PlayerEmpire, guiTechnology.TechnologyDefinition, ConstructionFlags.Discard))
							{
								if (component != null)
								{
									component.GuiTechnology = guiTechnology;
									button.Enable = true;
									if (manualFade)
									{
										// The button is enabled but drawn at its
										// FadeOnDisableFactor alpha, unless the caller manages
										// fading.
										button.Alpha = button.FadeOnDisableFactor;
									}

									AgeTooltip tooltip = customTooltip != null ? customTooltip : button.AgeTooltip;
									if (tooltip != null)
									{
										string missingTechnologyClickDescription = Localize("%MissingTechnologyClickDescription");
										// avoid infinite description extension
										if (!tooltip.Content.Contains(missingTechnologyClickDescription))
										{
											tooltip.Content = tooltip.Content + "\n" + missingTechnologyClickDescription;
										}
									}
								}
								// Returns after the first technology whose prerequisites pass,
								// even when the button has no hint component.
								return;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Single-failure version of the list overload. It does not check IsIgnorable and always uses
	/// the button's own tooltip.
	/// </summary>
	public static void FormatButtonHint(AgeTransform button, FailureInfo failureInfo, bool manualFade = true)
	{
		if (button != null)
		{
			button.Alpha = 1f;
			GuiButtonHint component = button.GetComponent<GuiButtonHint>();
			if (component != null)
			{
				component.GuiTechnology = null;
			}
			if (failureInfo.Flag == FailureFlags.MustHaveTechnology)
			{
				string text = failureInfo.Parameter.ToString();
				List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(text);
				for (int i = 0; i < technologyNamesByDescriptor.Count; i++)
				{
					GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(technologyNamesByDescriptor[i]);
					if (PrerequisiteHelper.CheckPrerequisites(PlayerEmpire, guiTechnology.TechnologyDefinition, ConstructionFlags.Discard))
					{
						if (component != null)
						{
							component.GuiTechnology = guiTechnology;
							button.Enable = true;
							if (manualFade)
							{
								button.Alpha = button.FadeOnDisableFactor;
							}
							AgeTooltip ageTooltip = button.AgeTooltip;
							if (ageTooltip != null)
							{
								// Like the list overload this appends the click text only once.
								string missingTechnologyClickDescription = Localize("%MissingTechnologyClickDescription");
								if (!ageTooltip.Content.Contains(missingTechnologyClickDescription))
								{
									ageTooltip.Content = ageTooltip.Content + "\n" + missingTechnologyClickDescription;
								}
							}
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// False when the button or its hint component is missing. Otherwise the component decides.
	/// </summary>
	public static bool IsHintActive(AgeTransform button)
	{
		if (button != null)
		{
			GuiButtonHint component = button.GetComponent<GuiButtonHint>();
			if (component != null)
			{
				return component.IsActive();
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the component's result, or false when the button or component is missing.
	/// </summary>
	public static bool ActivateHint(AgeTransform button)
	{
		if (button != null)
		{
			GuiButtonHint component = button.GetComponent<GuiButtonHint>();
			if (component != null)
			{
				return component.ActivateHint();
			}
		}
		return false;
	}

	/// <summary>
	/// Uses an ordinary space between the value and the coloured symbol. digitsNb sets the number
	/// of decimals.
	/// </summary>
	public static string FormatMoneyUpkeep(string indentifier, float upkeepValue, int digitsNb = 0)
	{
		return string.Format("{0} {1}", upkeepValue.ToString(digitsNb, false, false), Gui.GetSymbolString((StaticString)indentifier, true));
	}

	/// <summary>
	/// Single-cost Unity rich-text version. The number alone is coloured, with the unaffordable
	/// colour or the colour named after the resource, and no symbol is added. costResolutionContext
	/// must be non-null.
	/// </summary>
	public static string FormatCost_UnityGUI(ICost cost, ICostResolutionContext costResolutionContext, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = null)
	{
		if (interpreterVariables == null)
		{
			interpreterVariables = new KeyValuePair<Cyrotor.StaticString, object>[0];
		}
		DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
		Assert(agency != null);
		string str = string.Empty;
		// No provider is passed, so provider-specific bonuses are left out. Zero amounts are not
		// skipped here.
		float producCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, null, cost, interpreterVariables);
		float transferCost = -producCost;
		if (!string.IsNullOrEmpty(str))
		{
			str += "  ";
		}
		// Colorize in red the cost that can't be afforded.
		if(cost.Instant || cost.InstantOnCompletion)
		{
			if (!agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferCost))
			{
				str += Gui.ColorizeText_UnityGUI(producCost.ToString(0, false, false), Gui.GetColor((StaticString)"UnaffordableCost"));
				return str;
			}
		}
		// The resource name doubles as the GuiElement colour name.
		str += Gui.ColorizeText_UnityGUI(producCost.ToString(0, false, false), Gui.GetColor(cost.ResourceName));
		return str;
	}

	/// <summary>
	/// Loop version of FormatCost_UnityGUI over the provider's costs. It uses the provider-aware
	/// bonus and two-space separators.
	/// </summary>
	public static string FormatCosts_UnityGUI(ICostProvider costProvider, ICostResolutionContext costResolutionContext, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = null)
	{
		if (costProvider.Costs == null)
		{
			return string.Empty;
		}
		if (interpreterVariables == null)
		{
			interpreterVariables = new KeyValuePair<Cyrotor.StaticString, object>[0];
		}
		DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
		Assert(agency != null);
		string str = string.Empty;
		for (int i = 0; i < costProvider.Costs.Length; i++)
		{
			ICost cost = costProvider.Costs[i];
			float producCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, interpreterVariables);
			float transferCost = -producCost;
			if (!string.IsNullOrEmpty(str))
			{
				str += "  ";
			}
			// Colorize in red the cost that can't be afforded.
			if(cost.Instant || cost.InstantOnCompletion)
			{
				if (!agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferCost))
				{
					str += Gui.ColorizeText_UnityGUI(producCost.ToString(0, false, false), Gui.GetColor((StaticString)"UnaffordableCost"));
					continue;
				}
			}
			str += Gui.ColorizeText_UnityGUI(producCost.ToString(0, false, false), Gui.GetColor(cost.ResourceName));
		}
		return str;
	}

	/// <summary>
	/// Uses each cost's raw GetValue with no context, bonuses or rounding. Entries are separated by
	/// a single space.
	/// </summary>
	public static string FormatRawCosts(ICostProvider costProvider, KeyValuePair<Cyrotor.StaticString, object>[] interpreterVariables = null)
	{
		if (costProvider.Costs == null)
		{
			return string.Empty;
		}
		if (interpreterVariables == null)
		{
			interpreterVariables = new KeyValuePair<Cyrotor.StaticString, object>[0];
		}
		string str = string.Empty;
		for (int i = 0; i < costProvider.Costs.Length; i++)
		{
			ICost cost = costProvider.Costs[i];
			if (!string.IsNullOrEmpty(str))
			{
				str += " ";
			}
			float costValue = cost.GetValue();
			// For infinite value
			if (float.IsPositiveInfinity(costValue) || float.IsNegativeInfinity(costValue))
			{
				str = str + Localize(InfiniteString) + Gui.GetSymbolString(cost.ResourceName, true);
			}
			else
			{
				// The number is joined directly to the symbol with no space, using the float's
				// default culture-dependent formatting.
				str += costValue + Gui.GetSymbolString(cost.ResourceName, true);
			}
		}
		return str;
	}

	/// <summary>
	/// AssertNotNull is only active in diagnostic builds. Elsewhere this can return null, so use
	/// GuiServiceAvailable to check first.
	/// </summary>
	public static IGuiService GuiService
	{
		get
		{
			IGuiService service = Services.GetService<IGuiService>();
			AssertNotNull(service);
			return service;
		}
	}

	/// <summary>
	/// Checks whether the service is registered without asserting.
	/// </summary>
	public static bool GuiServiceAvailable
	{
		get
		{
			return Services.GetService<IGuiService>() != null;
		}
	}

	public static IGuiGameWindowService GuiGameWindowService
	{
		get
		{
			IGuiGameWindowService service = Services.GetService<IGuiGameWindowService>();
			AssertNotNull(service);
			return service;
		}
	}

	public static bool GuiGameWindowServiceAvailable
	{
		get
		{
			return Services.GetService<IGuiGameWindowService>() != null;
		}
	}

	public static IGuiNotificationService GuiNotificationService
	{
		get
		{
			IGuiNotificationService service = Services.GetService<IGuiNotificationService>();
			AssertNotNull(service);
			return service;
		}
	}

	public static IGuiNotificationOptionsService GuiNotificationSettingsService
	{
		get
		{
			IGuiNotificationOptionsService service = Services.GetService<IGuiNotificationOptionsService>();
			AssertNotNull(service);
			return service;
		}
	}

	public static IGuiWrapperProviderService GuiWrapperProviderService
	{
		get
		{
			IGuiWrapperProviderService service = Services.GetService<IGuiWrapperProviderService>();
			AssertNotNull(service);
			return service;
		}
	}

	public static IInputOptionsService InputOptionsService
	{
		get
		{
			IInputOptionsService service = Services.GetService<IInputOptionsService>();
			AssertNotNull(service);
			return service;
		}
	}

	/// <summary>
	/// Has no assertion, so a null result just means the service is not registered.
	/// </summary>
	public static IChromaService ChromaService
	{
		get
		{
			return Services.GetService<IChromaService>();
		}
	}

	/// <summary>
	/// Needs IGameService to be registered, since it is dereferenced. The result is null when the
	/// current game is not a Game.
	/// </summary>
	public static Game Game
	{
		get
		{
			var gameService = Services.GetService<IGameService>();
			AssertNotNull(gameService);
			return gameService.Game as Game;
		}
	}

	public static bool IsInGame
	{
		get
		{
			return Game != null;
		}
	}

	/// <summary>
	/// Null when the game window service is absent. That service is looked up twice per access.
	/// </summary>
	public static Empire PlayerEmpire
	{
		get
		{
			if (GuiGameWindowService != null)
			{
				return GuiGameWindowService.PlayerEmpire;
			}
			return null;
		}
	}

	/// <summary>
	/// Calls PlayerEmpire and the wrapper service twice each, so every access repeats the service
	/// lookups.
	/// </summary>
	public static GuiEmpire PlayerGuiEmpire
	{
		get
		{
			if (PlayerEmpire != null && GuiWrapperProviderService != null)
			{
				return GuiWrapperProviderService.GetGuiEmpire(PlayerEmpire);
			}
			return null;
		}
	}

	// In empire console we can change the inspected empire so we need an InspectedPlayerEmpire for it.
	public static Empire InspectedPlayerEmpire
	{
		get
		{
			return PlayerEmpire;
		}
	}

	public static GuiEmpire InspectedPlayerGuiEmpire
	{
		get
		{
			return PlayerGuiEmpire;
		}
	}

	/// <summary>
	/// Needed for faction choice wish can be :
	/// - filtered by a GuiEmpire in a game or
	/// - filtered at will in main menu
	/// </summary>
	public static IPropertyFilterProvider InspectedPropertyFilterProvider
	{
		// Precedence: in a game, the inspected player's GuiEmpire. Otherwise, if the faction
		// choice window is shown, its custom faction panel when that is shown, or else its
		// selected faction. Null in any other case.
		get
		{
			if (IsInGame)
			{
				return Gui.InspectedPlayerGuiEmpire;
			}
			FactionChoiceModalWindow window = GuiService.GetWindow<FactionChoiceModalWindow>(true);
			if (window != null && window.Shown)
			{
				if (window.CustomFactionPanel.Shown)
				{
					return window.CustomFactionPanel;
				}
				return window.SelectedGuiFaction;
			}
			return null;
		}
	}

	/// <summary>
	/// Fetched from Databases on each access rather than cached.
	/// </summary>
	public static IDatabase<GuiElement> GuiElementsDatabase
	{
		get
		{
			IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(true);
			return database;
		}
	}

	/// <summary>
	/// Meant to run as a Unity coroutine. Each yield of null waits one frame before the lookup is
	/// tried again, until the service is registered.
	/// </summary>
	public static IEnumerator WaitForService<T>() where T : class, IService
	{
		T service = Services.GetService<T>();
		while (service == null)
		{
			yield return null;
			service = Services.GetService<T>();
		}
		yield break;
	}

	/// <summary>
	/// Polls like WaitForService, then hands the found service to action exactly once.
	/// </summary>
	public static IEnumerator WaitForServiceThenAssign<T>(Action<T> action) where T : class, IService
	{
		AssertNotNull(action);
		T service = Services.GetService<T>();
		while (service == null)
		{
			yield return null;
			service = Services.GetService<T>();
		}
		action(service);
		yield break;
	}

	/// <summary>
	/// Same polling with the weak-reference lookup. The found reference is passed to action once.
	/// </summary>
	public static IEnumerator WaitForServiceThenAssignWeakRef<T>(Action<Cyrotor.WeakReference<T>> action) where T : class, IService
	{
		AssertNotNull(action);
		T serviceWeakRef = (T)Services.GetServiceWeakRef<T>();
		while (serviceWeakRef == null)
		{
			yield return null;
			serviceWeakRef = (T)Services.GetServiceWeakRef<T>();
		}
		action((Cyrotor.WeakReference<T>)serviceWeakRef);
		yield break;
	}

	public static PlayerController GetActivePlayerController()
	{
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		AssertNotNull(service);
		return service.ActivePlayerController;
	}

	public static GuiElement GetGuiElement(Cyrotor.StaticString guiElementName)
	{
		return GuiElementsDatabase.GetValue(guiElementName);
	}

	/// <summary>
	/// Null both when the element is missing and when it is not a T.
	/// </summary>
	public static T GetGuiElement<T>(Cyrotor.StaticString guiElementName) where T : GuiElement
	{
		return GetGuiElement(guiElementName) as T;
	}

	public static ExtendedGuiElement GetExtendedGuiElement(Cyrotor.StaticString guiElementName)
	{
		GuiElement element = GuiElementsDatabase.GetValue(guiElementName);
		return element as ExtendedGuiElement;
	}

	public static string GetTitle(Cyrotor.StaticString guiElementName)
	{
		return Cyrotor.Unity.Gui.Gui.GetTitle(guiElementName);
	}

	public static string GetAltTitle(Cyrotor.StaticString extendedGuiElementName)
	{
		return Cyrotor.Unity.Gui.Gui.GetAltTitle(extendedGuiElementName);
	}

	public static string GetDescription(Cyrotor.StaticString guiElementName)
	{
		return Cyrotor.Unity.Gui.Gui.GetDescription(guiElementName);
	}

	public static Texture2D GetTexture(Cyrotor.StaticString guiElementName, Cyrotor.StaticString size, Texture2D fallbackTexture = null)
	{
		return Cyrotor.Unity.Gui.Gui.GetTexture(guiElementName, size, fallbackTexture);
	}

	/// <summary>
	/// A null element logs an error and returns the fallback texture, or Unity's white texture when
	/// there is no fallback.
	/// </summary>
	public static Texture2D GetTexture(GuiElement guiElement, Cyrotor.StaticString size, Texture2D fallbackTexture = null)
	{
		if(guiElement == null)
		{
			LogError("Cannot find GuiElement. Returning fallback texture.");
			return fallbackTexture ?? Texture2D.whiteTexture;
		}
		return Cyrotor.Unity.Gui.Gui.GetTexture(guiElement, size, fallbackTexture);
	}

	/// <summary>
	/// Resolves a skin for a skinned element and reports whether that skin has an icon of the
	/// requested size. Gui.PlayerEmpire must be non-null.
	/// </summary>
	public static bool TryGetSkinnedTexture(GuiElement guielement, StaticString size, out Texture2D texture)
	{
		SkinnedGuiElement skinnedGuiElement = guielement as SkinnedGuiElement;
		if(skinnedGuiElement == null || string.IsNullOrEmpty(skinnedGuiElement.SkinName))
		{
			texture = null;
			return false;
		}
		// The skin applies when it matches the player faction's custom ship skin, or when the
		// player has motherships and the skin is the mothership skin.
		bool playerFactionSkin = Gui.PlayerEmpire.FactionShipsCustomSkin == skinnedGuiElement.SkinName;
		bool mothershipSkin = Gui.PlayerEmpire.HasMotherships && skinnedGuiElement.SkinName == SkinnedGuiElement.MothershipSkinName;
		if(!playerFactionSkin && !mothershipSkin)
		{
			texture = null;
			return false;
		}
		// The skin element's name is the base name with the skin name appended. For example,
		// "ShipA" with skin "Red" looks up "ShipARed".
		GuiElement skinGuiElement = Gui.GetGuiElement((StaticString)(skinnedGuiElement.Name + skinnedGuiElement.SkinName));
		if(skinGuiElement == null)
		{
			texture = null;
			return false;
		}
		// As we can have Skinned Skins we do a recursive call when the resulting skinGuiElement is a SkinnedGuiElement
		if(skinGuiElement is SkinnedGuiElement && Gui.TryGetSkinnedTexture(skinGuiElement, size, out texture))
		{
			return true;
		}
		// then we use our descriptors
		for (int j = 0; j < skinGuiElement.Icons.IconDefinitions.Length; j++)
		{
			GuiElementIconCollection.IconDefinition icon = skinGuiElement.Icons.IconDefinitions[j];
			// Reached when the skin element is not skinned itself or its own skin did not resolve.
			// Any icon of the exact size makes the texture come from the skin element.
			if (icon.Size == size)
			{
				texture = GetTexture(skinGuiElement, size, null);
				return true;
			}
		}
		texture = null;
		return false;
	}

	/// <summary>
	/// One-level version of the skin lookup, without recursion or a size check. The original
	/// element is returned whenever no skin applies or the skin element is missing.
	/// </summary>
	public static GuiElement GetSkinGuiElement(GuiElement guiElement)
	{
		SkinnedGuiElement skinnedGuiElement = guiElement as SkinnedGuiElement;
		if (skinnedGuiElement == null || string.IsNullOrEmpty(skinnedGuiElement.SkinName))
		{
			return guiElement;
		}
		bool playerFactionSkin = Gui.PlayerEmpire.FactionShipsCustomSkin == skinnedGuiElement.SkinName;
		bool mothershipSkin = Gui.PlayerEmpire.HasMotherships && skinnedGuiElement.SkinName == SkinnedGuiElement.MothershipSkinName;
		if (!playerFactionSkin && !mothershipSkin)
		{
			return guiElement;
		}
		GuiElement skinGuiElement = Gui.GetGuiElement((StaticString)(skinnedGuiElement.Name + skinnedGuiElement.SkinName));
		if (skinGuiElement == null)
		{
			return guiElement;
		}
		return skinGuiElement;
	}

	public static Texture2D GetTransparentTexture()
	{
		return AgeManager.Instance.FindDynamicTexture("Bitmaps/Atlased/Transparent", false, false);
	}

	public static void ForceRealTextureSize(AgePrimitiveImage imagePrimitive, bool autoCenter = false)
	{
		if (imagePrimitive.Image != null)
		{
			float width = (float)imagePrimitive.Image.width;
			float height = (float)imagePrimitive.Image.height;

			// Texture are always sized for a 1.5f upscale factor. It allows to have a good ratio between pixelized and smooth textures
			imagePrimitive.AgeTransform.Width = width * (AgeUtils.CurrentUpscaleFactor() / 1.5f);
			imagePrimitive.AgeTransform.Height = height * (AgeUtils.CurrentUpscaleFactor() / 1.5f);
			// With an upscale factor of 1.5 the transform matches the texture's pixel size. At
			// 1.0, a 64-pixel texture becomes about 42.7.
			if (autoCenter)
			{
				// Anchors the top-left corner at the parent's centre, then shifts it back by half
				// the new size so the image is centred.
				imagePrimitive.AgeTransform.PercentLeft = 50f;
				imagePrimitive.AgeTransform.PixelOffsetLeft = -0.5f * imagePrimitive.AgeTransform.Width;
				imagePrimitive.AgeTransform.PercentTop = 50f;
				imagePrimitive.AgeTransform.PixelOffsetTop = -0.5f * imagePrimitive.AgeTransform.Height;
			}
		}
	}

	public static string GetSymbolString(Cyrotor.StaticString extendedGuiElementName, bool colorized = true, bool returnAltTitleIfEmpty = false)
	{
		return Cyrotor.Unity.Gui.Gui.GetSymbolString(extendedGuiElementName, colorized, returnAltTitleIfEmpty);
	}

	public static string GetSymbolString(ExtendedGuiElement extendedGuiElement, bool colorized = true)
	{
		return Cyrotor.Unity.Gui.Gui.GetSymbolString(extendedGuiElement, colorized);
	}

	/// <summary>
	/// Inserts "Center" before the closing bracket of a bracketed symbol. For example, "[abc]"
	/// becomes "[abcCenter]". Strings without both brackets, including a single "[", are returned
	/// unchanged.
	/// </summary>
	public static string GetCenteredSymbolString(string symbolString)
	{
		if (!string.IsNullOrEmpty(symbolString) && symbolString[0] == '[' && symbolString[symbolString.Length - 1] == ']')
		{
			return symbolString.Substring(0, symbolString.Length - 1) + "Center]";
		}
		return symbolString;
	}

	public static AgeModifierSetTemplate GetStyleTemplate(Cyrotor.StaticString templateName)
	{
		return GuiService.FindModifierSetTemplate(templateName);
	}

	public static Camera GetCamera()
	{
		ICameraService service = Services.GetService<ICameraService>();
		AssertNotNull(service);
		return service.Camera;
	}

	public static Cyrotor.Unity.View.Cursor GetCursor()
	{
		var service = Services.GetService<ICursorService>();
		AssertNotNull(service);
		return service.CurrentCursor;
	}

	public static void AddMouseCursorKey(Cyrotor.StaticString mouseCursorKey)
	{
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.AddKey(mouseCursorKey);
		}
	}

	public static void RemoveMouseCursorKey(Cyrotor.StaticString mouseCursorKey)
	{
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.RemoveKey(mouseCursorKey);
		}
	}

	/// <summary>
	/// For GUI performances, the galaxy camera is usually deactivated.
	/// However, this function activates it anyway (but is not persistent).
	/// setGalaxyCameraOptimized must be called when leaving the GUI. <br/>
	/// WARNING : Please monitor the FPS in the LandscapeManagement menu when changing this to make sure that you don't introduce a performance hit in the GUI.
	/// </summary>v
	public static void ShowGalaxyForOptimization()
	{
		if (IsInGame)
		{
			// Has no effect outside a game. A single HideGalaxyForOptimization call disables the
			// camera again, however many times this was called.
			CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);
			cameraPreRenderHookHandler.WorldCamera.enabled = true;
		}
	}

	/// <summary>
	/// For GUI performances, the galaxy camera is usually deactivated.
	/// This function must be called when leaving the GUI that has been shown with showGalaxyForOptimization. <br/>
	/// WARNING : Please monitor the FPS in the LandscapeManagement menu when changing this to make sure that you don't introduce a performance hit in the GUI.
	/// </summary>
	public static void HideGalaxyForOptimization()
	{
		if (IsInGame)
		{
			CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);
			cameraPreRenderHookHandler.WorldCamera.enabled = false;
		}
	}

	/// <summary>
	/// Checks the conditions in a fixed order and reports the first failure through failureFlag. On
	/// success the flag is null.
	/// </summary>
	public static bool CanSave(out StaticString failureFlag)
	{
		failureFlag = null;
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		if (gameSerializationService == null || !GuiGameWindowServiceAvailable || GuiGameWindowService.IsInLoadingWindow)
		{
			failureFlag = FailureFlags.NotReady;
			return false;
		}
		if (!GuiGameWindowService.GameReady)
		{
			failureFlag = FailureFlags.NotInGame;
			return false;
		}
		if (GuiGameWindowService.IsSaving)
		{
			failureFlag = FailureFlags.GameIsSaving;
			return false;
		}
		if(GuiGameWindowService.IsInBattle)
		{
			failureFlag = FailureFlags.EncounterInProgress;
			return false;
		}
		IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
		// The turn-state check is skipped when any link in the controller chain is missing, which
		// lets saving go ahead. It fails only when the state is neither the main turn state nor
		// the finished-turn state.
		if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && playerControllerRepository.ActivePlayerController.GameInterface != null && !(playerControllerRepository.ActivePlayerController.GameInterface.CurrentState is GameClientState_Turn_Main) && !(playerControllerRepository.ActivePlayerController.GameInterface.CurrentState is GameClientState_Turn_Finished))
		{
			failureFlag = FailureFlags.NotInStateTurnMain;
		}
		// The last check sets the flag without returning early, so the result is taken from
		// whether the flag is still null.
		return failureFlag == null;
	}

	/// <summary>
	/// Same scheme as CanSave, with extra checks: the GUI windows must be loaded, no message box
	/// may be visible, and the session must not be multiplayer. Unlike CanSave it does not require
	/// GameReady.
	/// </summary>
	public static bool CanLoad(out StaticString failureFlag)
	{
		failureFlag = null;
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		if (gameSerializationService == null || !GuiGameWindowServiceAvailable || !GuiGameWindowService.GuiWindowsLoaded || GuiGameWindowService.IsInLoadingWindow)
		{
			failureFlag = FailureFlags.NotReady;
			return false;
		}
		// Both message box windows must exist, because Visible is read on each without a null
		// check.
		MessageBoxWindow window = Gui.GuiService.GetWindow<MessageBoxWindow>(true);
		MessageBoxNonBlockingWindow window2 = Gui.GuiService.GetWindow<MessageBoxNonBlockingWindow>(true);
		if (window.Visible || window2.Visible)
		{
			failureFlag = FailureFlags.NotReady;
			return false;
		}
		ISessionService service = Services.GetService<ISessionService>();
		// A missing session service or session does not block loading. Only a session mode other
		// than Single does.
		if (service != null && service.Session != null && service.Session.SessionMode != SessionMode.Single)
		{
			failureFlag = FailureFlags.InMultiplayerSession;
			return false;
		}
		if (GuiGameWindowService.IsSaving)
		{
			failureFlag = FailureFlags.GameIsSaving;
			return false;
		}
		if(GuiGameWindowService.IsInBattle)
		{
			failureFlag = FailureFlags.EncounterInProgress;
			return false;
		}
		IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && playerControllerRepository.ActivePlayerController.GameInterface != null && !(playerControllerRepository.ActivePlayerController.GameInterface.CurrentState is GameClientState_Turn_Main) && !(playerControllerRepository.ActivePlayerController.GameInterface.CurrentState is GameClientState_Turn_Finished))
		{
			failureFlag = FailureFlags.NotInStateTurnMain;
		}
		return failureFlag == null;
	}

	/// <summary>
	/// Appends a new line with the highlighted primary and/or secondary key combination, joined by
	/// the localized "%Or". The string is left unchanged when neither is bound.
	/// </summary>
	public static void AddShortcutToLocalizedString(InputBinding inputBinding, ref string baseLocalizedString)
	{
		// Only the primary combination is null-checked, so SecondaryKeyCombination must be
		// non-null.
		if (inputBinding == null || inputBinding.PrimaryKeyCombination == null)
		{
			return;
		}
		string str = string.Empty;
		// add primary shortcut
		if (!inputBinding.PrimaryKeyCombination.Equals(KeyCombination.None))
		{
			str += Gui.HighlightText(inputBinding.PrimaryKeyCombination.ToLocalizedString());
		}
		// add secondary shortcut
		if (!inputBinding.SecondaryKeyCombination.Equals(KeyCombination.None))
		{
			if (!string.IsNullOrEmpty(str))
			{
				str = str + " " + Localize("%Or") + " ";
			}
			str += Gui.HighlightText(inputBinding.SecondaryKeyCombination.ToLocalizedString());
		}
		// Modify localized string
		if (!string.IsNullOrEmpty(str))
		{
			baseLocalizedString = baseLocalizedString + "\n" + Localize("%InputBindingsShortcutTitle", str);
		}
	}

	/// <summary>
	/// This utility create a Dots animation for the given source text on a label modifier set assuming that the label have an array mode.
	/// For example, with a sourceText == "foo" the label will have 4 states from "foo" to "foo..."
	/// </summary>
	public static void ConfigureLabelAnimatedDots(AgeModifierSet labelModifierSet, string sourceText, bool delayFirstDot = true)
	{
		if (labelModifierSet.ModifierItems.Length == 0) // for optimization purpose
		{
			LogError("The Label Modifier Set has no Modifie Item.");
			return;
		}
		AgeModifierItem textModifierItem;
		if (!labelModifierSet.TryGetModifierItem("AgePrimitiveLabel", "Text", out textModifierItem))
		{
			LogError("The Label Modifier Set has no AgePrimitiveLabel modifier for the Text property.");
			return;
		}
		if (textModifierItem.ModifierMode != AgeModifierMode.Array || textModifierItem.NumValues == 0)
		{
			LogError("The Modifier Item is not in Array Mode or have 0 Values");
			return;
		}
		// Build the localized source text
		string localizedSourceText = sourceText;
		if (Gui.IsLocalizationKey(localizedSourceText))
		{
			localizedSourceText = Gui.Localize(localizedSourceText);
		}
		// Apply it on the label modifier
		for (int i = 0; i < textModifierItem.NumValues; i++)
		{
			// For example, "foo" with four values and delayFirstDot gives "foo", "foo.", "foo..",
			// "foo...". Without the delay, each value gains one more dot, from "foo." to
			// "foo....".
			if(!delayFirstDot || i > 0)
			{
				localizedSourceText += ".";
			}
			textModifierItem.SetValue(i, localizedSourceText);
		}
	}

	/// <summary>
	/// Returns null when the session does not provide lobby slots or no slot matches.
	/// </summary>
	public static LobbySlot GetPlayerLobbySlot(Session session)
	{
		AssertNotNull(session);
		ILobbySlotProvider provider = session as ILobbySlotProvider;
		if (provider == null)
		{
			LogWarning("Could not get the lobby slot provider.");
			return null;
		}
		var steamService = Cyrotor.Unity.Framework.Services.GetService<ISteamService>();
		// With Steam running, the slot whose member ID equals the session's user is returned.
		// Otherwise the first human slot is used.
		if(steamService != null && steamService.IsSteamRunning)
		{
			foreach (LobbySlot slot in provider)
			{
				if (slot.SteamIDMember == session.SteamIDUser)
				{
					return slot;
				}
			}
		}
		else
		{
			foreach (LobbySlot slot in provider)
			{
				if (slot.IsHuman)
				{
					return slot;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Show a disclaimer for the early access if one player has reached the victory score.
	/// </summary>
	public static void ShowLongGameDisclaimerIfNeeded()
	{
		if (Game == null || Game.Empires == null)
		{
			return;
		}

		bool victoryScoreAchieved = false;
		// Stops at the first major empire whose "VictoryScore" condition is achieved.
		foreach (MajorEmpire majorEmpire in Game.EnumerableMajorEmpires)
		{
			var victoryConditionScore = majorEmpire.GetVictoryCondition("VictoryScore");
			if (victoryConditionScore != null && victoryConditionScore.Achieved)
			{
				victoryScoreAchieved = true;
				break;
			}
		}

		// Nothing records that the disclaimer was already shown, so every call made while the
		// condition holds shows it again.
		if (victoryScoreAchieved)
		{
			var window = GuiService.GetWindow<DisclaimerModalWindow>(true);
			window.ShowInformative("%EarlyAccessLongGameTitle", "%EarlyAccessLongGameDescription");
		}
	}

	/// <summary>
	/// The whole call is removed outside the Unity editor.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void RenameIfInUnityEditor(GameObject gameObject, string name)
	{
		gameObject.name = name;
	}

	/// <summary>
	/// A localization key is any non-empty string whose first character is '%'.
	/// </summary>
	public static bool IsLocalizationKey(string input)
	{
		return !string.IsNullOrEmpty(input) && input[0] == '%';
	}

	/// <summary>
	/// A result equal to the key counts as not found, including a translation that happens to be
	/// identical to its key.
	/// </summary>
	public static bool TryLocalize(string localizationKey, out string localizedElement)
	{
		localizedElement = AgeLocalizer.Instance.LocalizeString(localizationKey, null);
		return localizedElement != localizationKey;
	}

	public static string Localize(string localizationKey)
	{
		return AgeLocalizer.Instance.LocalizeString(localizationKey, null);
	}

	/// <summary>
	/// The localized text is used as a format string, so its braces must form valid placeholders.
	/// </summary>
	public static string Localize(string localizationKey, object parameter)
	{
		return string.Format(AgeLocalizer.Instance.LocalizeString(localizationKey, null), parameter);
	}

	public static string Localize(string localizationKey, object parameter1, object parameter2)
	{
		return string.Format(AgeLocalizer.Instance.LocalizeString(localizationKey, null), parameter1, parameter2);
	}

	public static string Localize(string localizationKey, object parameter1, object parameter2, object parameter3)
	{
		return string.Format(AgeLocalizer.Instance.LocalizeString(localizationKey, null), parameter1, parameter2, parameter3);
	}

	/// <summary>
	/// With no variables, string.Format is skipped, so literal braces in the text survive. Calls
	/// with one to three arguments bind to the fixed-arity overloads above instead.
	/// </summary>
	public static string Localize(string localizationKey, params object[] variables)
	{
		if (variables.Length == 0)
		{
			return AgeLocalizer.Instance.LocalizeString(localizationKey, null);
		}
		return string.Format(AgeLocalizer.Instance.LocalizeString(localizationKey, null), variables);
	}

	/// <summary>
	/// With highlit, the title is wrapped in the HighlightText tag and RevertString.
	/// </summary>
	public static string GetLocalizedTitle(Cyrotor.StaticString guiElementName, bool highlit = false)
	{
		string title = Localize(GetTitle(guiElementName));
		return highlit ? HighlightText(title) : title;
	}

	public static string GetLocalizedDescription(Cyrotor.StaticString guiElementName)
	{
		return Localize(GetDescription(guiElementName));
	}

	public static string LocalizeWithShortcut(string localizationKey, InputBinding inputBinding)
	{
		string localizedString = Localize(localizationKey);
		AddShortcutToLocalizedString(inputBinding, ref localizedString);
		return localizedString;
	}

	/// <summary>
	/// Replaces the localized happiness title with the localized obedience title, after that
	/// title's own "[happiness" symbol markup has been turned into "[obedience".
	/// </summary>
	public static string ReplaceHappinessByObedience(string localizedText)
	{
		return localizedText.Replace(Localize("%ClassHappinessTitle"), Localize("%ObedienceTitle").Replace("[happiness", "[obedience"));
	}

	/// <summary>
	/// Plain text replacement, so "[happinessCenter]" becomes "[honorCenter]".
	/// </summary>
	public static string ReplaceHappinessByHonor(string localizedText)
	{
		return localizedText.Replace("[happiness", "[honor");
	}

	/// <summary>
	/// Resolves the name to an extended GuiElement first. A missing element warns and returns null.
	/// </summary>
	public static GuiElementSoundCollection.SoundDefinition GetSoundDefinition(Cyrotor.StaticString guiElementName, Cyrotor.StaticString tagName)
	{
		ExtendedGuiElement guiElement = GetExtendedGuiElement(guiElementName);
		if (guiElement == null)
		{
			LogWarning("Cannot find the GuiElement '{0}'", guiElementName);
			return null;
		}
		return GetSoundDefinition(guiElement, tagName);
	}

	public static GuiElementSoundCollection.SoundDefinition GetSoundDefinition(ExtendedGuiElement guiElement, Cyrotor.StaticString tagName)
	{
		if (guiElement == null)
		{
			LogError("Trying to get a sound definition for tag '{0}' from a null gui element.", tagName.ToString());
			return null;
		}
		if (StaticString.IsNullOrEmpty(tagName))
		{
			LogWarning("Empty tag Name for GuiElement '{0}'", guiElement.Name);
			return null;
		}
		if (guiElement.Sounds == null)
		{
			return null;
		}
		// Looked up by tag in the element's sound collection. A null collection gives null.
		return guiElement.Sounds[tagName];
	}

	public static void PlaySoundTag(GuiElementSoundCollection.SoundDefinition soundDefinition)
	{
		if (soundDefinition == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(soundDefinition.EventName))
		{
			return;
		}
		// Music definitions go through PlayMusic. All others are posted as plain audio events.
		if (soundDefinition.IsMusic)
		{
			AgeAudioInterface.PlayMusic(3, (StaticString)soundDefinition.EventName);
		}
		else
		{
			AgeAudioInterface.PostEvent((StaticString)soundDefinition.EventName);
		}
	}

	/// <summary>
	/// A missing definition is reported through the Audio log and nothing is played.
	/// </summary>
	public static void PlaySound(Cyrotor.StaticString extendedGuiElementName, Cyrotor.StaticString soundType)
	{
		GuiElementSoundCollection.SoundDefinition soundDefinition = GetSoundDefinition(extendedGuiElementName, soundType);
		if (soundDefinition == null)
		{
			Audio.LogWarning("Missing SoundDefinition '{0}' of type '{1}' in GuiElement '{2}'", soundType, soundType, extendedGuiElementName);
			return;
		}
		PlaySoundTag(soundDefinition);
	}

	/// <summary>
	/// Needs the audio service to be registered. It posts a non-positional event.
	/// </summary>
	public static void PlaySound(uint wwiseEvent)
	{
		IAudioService audioService = Services.GetService<IAudioService>();
		AssertNotNull(audioService);
		audioService.Post2DEvent(wwiseEvent);
	}

	public static void PlaySound(AudioMaterial audioMaterial)
	{
		if (audioMaterial == null)
		{
			LogWarning("The AudioMaterial is null.");
			return;
		}
		IAudioService audioService = Services.GetService<IAudioService>();
		AssertNotNull(audioService);
		audioService.Post2DEvent(audioMaterial);
	}

	/// <summary>
	/// Needs the audio service to be registered, like PlaySound.
	/// </summary>
	public static void SetSwitch(uint wwiseSwitchGroup, uint wwiseSwitchState)
	{
		IAudioService audioService = Services.GetService<IAudioService>();
		AssertNotNull(audioService);
		audioService.Set2DSwitch(wwiseSwitchGroup, wwiseSwitchState);
	}

	/// <summary>
	/// Cache for ColorPositiveGreen. Color.clear means not loaded.
	/// </summary>
	private static Color colorPositiveGreenCache = Color.clear;

	private static Color colorNegativeRedCache = Color.clear;

	/// <summary>
	/// Shared by all profiling calls. Entries live from StartProfiling until StopProfiling.
	/// </summary>
	private static Dictionary<string, Stopwatch> stopwatchesByIdentifiers = new Dictionary<string, Stopwatch>();

	/// <summary>
	/// Reused result buffer for both MergeCosts overloads and the two MergeAndFormatCosts methods.
	/// It is never replaced, only cleared.
	/// </summary>
	private readonly static Dictionary<CostProperties, float> mergeCostDictionnary = new Dictionary<CostProperties, float>();

	/// <summary>
	/// Opening tag for variable-coloured text. It is a mutable public static, so changing it
	/// affects every later caller.
	/// </summary>
	public static string VariableColorString = "#E3BDAC#";

	/// <summary>
	/// Closing tag that ends the current colour. ColorizeText and FormatFailure emit it.
	/// </summary>
	public static string RevertString = "#REVERT#";

	public static string InfiniteString = "%SubCategoryInfiniteTitle";

	/// <summary>
	/// Non-breaking space that keeps a cost value and its symbol on one line.
	/// </summary>
	public static string InsecableSpace = "\u00A0";

	public enum ControlType : int
	{
		Checkbox,
		Droplist,
		Slider,
		Textfield,
		Custom
	}

	/// <summary>
	/// FormatAmount defaults to Floor, while the cost formatters default to None. MidAwayFromZero
	/// is handled only by FormatAmount.
	/// </summary>
	public enum Rounding : int
	{
		Floor,
		Ceil,
		Round,
		None,
		MidAwayFromZero
	}

	/// <summary>
	/// Dictionary key used to merge costs. Two costs merge only when the resource name and both
	/// instant flags all match.
	/// </summary>
	public struct CostProperties : IEquatable<CostProperties>
	{
		public readonly StaticString ResourceName;

		public readonly bool Instant;

		public readonly bool InstantOnCompletion;

		public CostProperties(ICost cost) : this(cost.ResourceName, cost.Instant, cost.InstantOnCompletion) { }

		public CostProperties(StaticString resourceName, bool instant, bool instantOnCompletion)
		{
			this.ResourceName = resourceName;
			this.Instant = instant;
			this.InstantOnCompletion = instantOnCompletion;
		}

		/// <summary>
		/// Combines the three fields by multiplying the running hash by 397 and XOR-ing in the next
		/// field. A null resource name counts as 0.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = ResourceName != null ? ResourceName.GetHashCode() : 0;
			hash = (hash * 397) ^ Instant.GetHashCode();
			hash = (hash * 397) ^ InstantOnCompletion.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Dictionary's default comparer uses this IEquatable method for the struct, so
		/// Equals(object) is not needed for the merge.
		/// </summary>
		public bool Equals(CostProperties other)
		{
			return ResourceName == other.ResourceName && Instant == other.Instant && InstantOnCompletion == other.InstantOnCompletion;
		}
	}

	/// <summary>
	/// GuiElement colour names to pass to GetColor.
	/// </summary>
	public static class Colors
	{
		public static readonly StaticString LabelVariable = "ColorLabelVariable";

		public static readonly StaticString NegativeRed = "ColorNegativeRed";

		public static readonly StaticString ColorCellGrey = "ColorCellGrey";
	}

	public static class MovieType
	{
		public static StaticString Default = new StaticString("Default");

		public static StaticString Intro = new StaticString("Intro");

		public static StaticString Outro = new StaticString("Outro");

		public static StaticString MetaplotLostBack = new StaticString("MetaplotLostBack");

		public static StaticString MetaplotLostNotBack = new StaticString("MetaplotLostNotBack");

		public static StaticString MetaplotLostBackSuccess = new StaticString("MetaplotLostBackSuccess");
	}

	/// <summary>
	/// Named texture size keys.
	/// </summary>
	public static class ImageSize
	{
		public static StaticString Tiny = new StaticString("Tiny");

		public static StaticString Small = new StaticString("Small");

		public static StaticString SmallInverted = new StaticString("SmallInverted");

		public static StaticString SmallExtended = new StaticString("SmallExtended");

		public static StaticString Medium = new StaticString("Medium");

		public static StaticString MediumInverted = new StaticString("MediumInverted");

		public static StaticString MediumExtended = new StaticString("MediumExtended");

		public static StaticString Movie = new StaticString("Movie");

		public static StaticString Large = new StaticString("Large");

		public static StaticString Mood = new StaticString("Mood");

		public static StaticString Planetoid = new StaticString("Planetoid");

		public static StaticString Category = new StaticString("Category");

		public static StaticString Leader = new StaticString("Leader");

		public static StaticString LeaderPortrait = new StaticString("LeaderPortrait");

		public static StaticString AdvancedPlay = new StaticString("AdvancedPlay");

		public static StaticString Quest = new StaticString("Quest");

		public static StaticString Loading = new StaticString("Loading");
	}

	public static class SoundEvent
	{
		public static StaticString Outro = new StaticString("Outro");
	}

	public static class ChromaColors
	{
		/// Named as they are in chroma colors
		public static Corale.Colore.Core.Color EndlessSpaceBlue = new Corale.Colore.Core.Color((byte)54, (byte)185, (byte)220);

		public static Corale.Colore.Core.Color Active = new Corale.Colore.Core.Color((byte)255, (byte)255, (byte)255);

		public static Corale.Colore.Core.Color Available = new Corale.Colore.Core.Color((byte)255, (byte)255, (byte)255);

		public static Corale.Colore.Core.Color Disabled = new Corale.Colore.Core.Color((byte)0, (byte)0, (byte)0);

		private static readonly StaticString EndlessSpaceBlueColorName = new StaticString("ChromaEndlessSpaceBlueColor");

		private static readonly StaticString ActiveColorName = new StaticString("ChromaActiveColor");

		private static readonly StaticString AvailableColorName = new StaticString("ChromaAvailableColor");

		private static readonly StaticString DisabledColorName = new StaticString("ChromaDisabledColor");

		/// <summary>
		/// Replaces the default colours with the ones defined in GuiElements. Until this runs, the
		/// defaults set above are in effect.
		/// </summary>
		public static void LoadColorsFromGuiElements()
		{
			EndlessSpaceBlue = GetChromaColorFromGuiElement(EndlessSpaceBlueColorName);
			Active = GetChromaColorFromGuiElement(ActiveColorName);
			Available = GetChromaColorFromGuiElement(AvailableColorName);
			Disabled = GetChromaColorFromGuiElement(DisabledColorName);
		}

		/// <summary>
		/// Drops alpha and passes the 0..1 float channels, unlike the byte-valued defaults above.
		/// </summary>
		public static Corale.Colore.Core.Color GetChromaColorFromGuiElement(StaticString name)
		{
			Color color = Gui.GetColor(name);
			return new Corale.Colore.Core.Color(color.r, color.g, color.b);
		}
	}
}
