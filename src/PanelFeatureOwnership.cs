/*
 * Lists every owner of a target that exposes IOwnershipsProvider, with one instantiated line item
 * per ownership, and reports failure for any other target.
 */
using UnityEngine;

public class PanelFeatureOwnership : GuiPanelFeature
{
	public GameObject OwnerLinePrefab;

	public AgeTransform OwnerLineTable;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		IOwnershipsProvider ownershipsProvider = target as IOwnershipsProvider;
		if (ownershipsProvider == null)
		{
			FailAndHide("{0} is expecting a IOwnershipsProvider. Got a {1} instead.", GetType(), (target != null) ? target.GetType() : null);
			return;
		}
		// Old lines are destroyed first, so a rebind does not add to the previous target's lines.
		OwnerLineTable.DestroyAllChildren();
		foreach (IOwnershipProvider ownership in ownershipsProvider.Ownerships)
		{
			AgeTransform ageTransform = OwnerLineTable.InstantiateChild(OwnerLinePrefab, "Child");
			PanelFeatureOwnershipLineItem component = ageTransform.GetComponent<PanelFeatureOwnershipLineItem>();
			Gui.AssertNotNull(component);
			component.Bind(ownership);
		}
		// Arranged only after every line exists, so the layout accounts for all of them.
		base.AgeTransform.ArrangeChildren(true);
	}
}
