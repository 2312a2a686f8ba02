/*
 * A GUI view of a constructible. It combines the category, cost, prerequisite, upkeep and effect
 * provider contracts with titles, a tooltip class, images and a settable Construction.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IGuiConstructible : IGuiCategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, IFinalCostsProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider, IDescriptorEffectInQueueProvider, IUpkeepProvider, IDescriptorEffectProvider
{
	IConstructible Constructible
	{
		get;
	}

	StaticString Name
	{
		get;
	}

	string Title
	{
		get;
	}

	string AltTitle
	{
		get;
	}

	string TooltipClass
	{
		get;
	}

	Construction Construction
	{
		get;
		set;
	}

	string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false);

	Texture2D GetImage(StaticString imageSize);

	/// <summary>
	/// The industry cost is resolved against the cost context the caller passes in.
	/// </summary>
	float GetIndustryCost(ICostResolutionContext context);
}
