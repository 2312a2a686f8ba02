// Stand-in for the framework's GUI helpers: looks GUI elements up in their database for titles, colours, symbols and textures.
namespace Cyrotor.Unity.Gui
{
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	public static class Gui
	{
		public static GuiElement GetGuiElement(StaticString guiElementName)
		{
			if (StaticString.IsNullOrEmpty(guiElementName))
			{
				return null;
			}

			IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
			if (database == null)
			{
				return null;
			}

			GuiElement guiElement;
			database.TryGetValue(guiElementName, out guiElement);
			return guiElement;
		}

		public static ExtendedGuiElement GetExtendedGuiElement(StaticString guiElementName)
		{
			return Gui.GetGuiElement(guiElementName) as ExtendedGuiElement;
		}

		public static string GetTitle(StaticString guiElementName)
		{
			GuiElement guiElement = Gui.GetGuiElement(guiElementName);
			return (guiElement != null) ? AgeLocalizer.Instance.LocalizeString(guiElement.Title) : string.Empty;
		}

		public static string GetAltTitle(StaticString extendedGuiElementName)
		{
			ExtendedGuiElement guiElement = Gui.GetExtendedGuiElement(extendedGuiElementName);
			return (guiElement != null) ? AgeLocalizer.Instance.LocalizeString(guiElement.AltTitle) : string.Empty;
		}

		public static string GetDescription(StaticString guiElementName)
		{
			GuiElement guiElement = Gui.GetGuiElement(guiElementName);
			return (guiElement != null) ? AgeLocalizer.Instance.LocalizeString(guiElement.Description) : string.Empty;
		}

		public static Color GetColor(StaticString extendedGuiElementName, bool silent = false)
		{
			ExtendedGuiElement guiElement = Gui.GetExtendedGuiElement(extendedGuiElementName);
			return (guiElement != null) ? guiElement.Color : Color.white;
		}

		public static Texture2D GetTexture(StaticString guiElementName, StaticString size, Texture2D fallbackTexture = null)
		{
			return Gui.GetTexture(Gui.GetGuiElement(guiElementName), size, fallbackTexture);
		}

		public static Texture2D GetTexture(GuiElement guiElement, StaticString size, Texture2D fallbackTexture = null)
		{
			if (guiElement == null || guiElement.Icons == null)
			{
				return fallbackTexture;
			}

			string path = guiElement.Icons[size];
			if (string.IsNullOrEmpty(path))
			{
				return fallbackTexture;
			}

			return AgeManager.Instance.FindDynamicTexture(path, false, false) ?? fallbackTexture;
		}

		public static string GetSymbolString(StaticString extendedGuiElementName, bool colorized, bool returnAltTitleIfEmpty = false)
		{
			ExtendedGuiElement guiElement = Gui.GetExtendedGuiElement(extendedGuiElementName);
			if (guiElement == null)
			{
				return string.Empty;
			}

			if (string.IsNullOrEmpty(guiElement.SymbolString) && returnAltTitleIfEmpty)
			{
				return AgeLocalizer.Instance.LocalizeString(guiElement.AltTitle);
			}

			return Gui.GetSymbolString(guiElement, colorized);
		}

		public static string GetSymbolString(ExtendedGuiElement extendedGuiElement, bool colorized)
		{
			if (extendedGuiElement == null || string.IsNullOrEmpty(extendedGuiElement.SymbolString))
			{
				return string.Empty;
			}

			if (!colorized)
			{
				return extendedGuiElement.SymbolString;
			}

			return AgeUtils.ColorToHexaKey(extendedGuiElement.Color) + extendedGuiElement.SymbolString + "#REVERT#";
		}
	}
}
