/*
 * A read-only description of a diplomatic term for the GUI. It covers the term's name, type and
 * texts, its application method, its amount and stock values, and its colour and tooltip data. It
 * also gives cost, cooldown, priority and failure text, plus an image lookup by size.
 */
using Cyrotor;
using UnityEngine;

public interface IGuiDiplomaticTerm
{
	StaticString Name
	{
		get;
	}

	GuiDiplomaticTermType Type
	{
		get;
	}

	string Title
	{
		get;
	}

	string Description
	{
		get;
	}

	string Category
	{
		get;
	}

	DiplomaticTerm.ApplicationMethod ApplicationMethod
	{
		get;
	}

	bool IsQuantified
	{
		get;
	}

	float Amount
	{
		get;
	}

	float ResourceStockValue
	{
		get;
	}

	float OtherEmpireResourceStockValue
	{
		get;
	}

	float OtherEmpireResourceMaxValue
	{
		get;
	}

	Color Color
	{
		get;
	}

	string TooltipClass
	{
		get;
	}

	object TooltipTarget
	{
		get;
	}

	object TooltipContext
	{
		get;
	}

	float EmpirePointCost
	{
		get;
	}

	int Cooldown
	{
		get;
	}

	float AIPreviewFeedbackValue
	{
		get;
	}

	bool Hidden
	{
		get;
	}

	string FailureInfos
	{
		get;
	}

	int Priority
	{
		get;
	}

	Texture2D GetImage(StaticString imageSize);
}
