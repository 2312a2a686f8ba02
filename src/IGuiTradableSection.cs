/*
 * A section that groups IGuiTradable entries under a TradableCategory. It has settable links to
 * its gui element and item list, a validity check per Empire that takes a FailureInfo list, a
 * title built against an AgePrimitiveLabel, and a refresh of its items.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public interface IGuiTradableSection
{
	StaticString Name
	{
		get;
	}

	string Description
	{
		get;
	}

	TradableSectionGuiElement TradableSectionGuiElement
	{
		get;
		set;
	}

	TradableCategory TradableCategory
	{
		get;
		set;
	}

	List<IGuiTradable> GuiTradables
	{
		get;
		set;
	}

	bool IsValid(Empire empire, List<FailureInfo> failureInfos);

	string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false);

	void RefreshGuiTradables();
}
