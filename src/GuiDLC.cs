/*
 * Wraps a downloadable content entry for GUI lists, deriving its category and localized type title
 * from the enum name of its type. When HandleAccessibility is set, entries are also
 * sub-categorized as activated or deactivated.
 */
using System;
using Cyrotor.Unity.Gui;

public class GuiDLC : GuiWrapper
{
	public GuiDLC(DownloadableContent downloadableContent) : base(downloadableContent.Name)
	{
		this.DownloadableContent = downloadableContent;
	}

	public DownloadableContent DownloadableContent { get; private set; }

	public DownloadableContentType Type
	{
		get
		{
			return this.DownloadableContent.Type;
		}
	}

	public string LocalizedTypeTitle
	{
		get
		{
			// The key is built from the enum name, as "%DLCType" + type name + "Title".
			return Gui.Localize("%DLCType" + this.Type.ToString() + "Title", new object[0]);
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "DLCItem";
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryDLC" + this.Type.ToString();
		}
	}

	public override string SubCategory
	{
		get
		{
			if (!this.HandleAccessibility)
			{
				// With accessibility handling off, there is no sub-category, so entries are not
				// split by status.
				return string.Empty;
			}
			// Any status ordered at or after Activated counts as activated, which relies on the
			// enum's value order.
			bool flag = this.DownloadableContent.Accessibility >= DownloadableContent.Status.Activated;
			return "SubCategoryDLC" + (flag ? "Activated" : "Deactivated");
		}
	}

	public bool HandleAccessibility { get; set; }

	public GuiElement GuiElement
	{
		get
		{
			return this.guiElement;
		}
	}
}
