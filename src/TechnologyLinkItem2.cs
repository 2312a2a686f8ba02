/*
 * Draws the connector between technologies on a circular tree in one of two shapes. A
 * cost-reduction link is two radial lines joined by an arc, and it hands its path to a
 * TechnologyLinkSpark so that Animate can run a spark along it. An exclusion link is a short
 * radial tick splitting an arc into two halves, with the spark hidden. Each Bind method stores the
 * link wrapper first, and Unbind clears it, releasing the spark only for cost-reduction links.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TechnologyLinkItem2 : GuiBehaviour
{
	public const float TechnologyBorderRadius = 0.015345269f;
	public const float ExclusionEdgeRadius = 6;
	public const float StandardLineThickness = 1.7f;
	public const float ExclusionLineThickness = 2.2f;

	public AgePrimitiveLineRadial Line1;
	public AgePrimitiveLineRadial Line2;
	public AgePrimitiveArc Arc1;
	public AgePrimitiveArc Arc2;
	public TechnologyLinkSpark Spark;
	public GuiTechnologyLink2 GuiTechnologyLink { get; private set; }

	public void BindCostReductionLine(GuiTechnologyLink2 guiTechnologyLink, float minRadius, float maxRadius, float firstAngle, float secondAngle, float interradius, GuiValueController zoomController)
	{
		this.Bind(guiTechnologyLink, zoomController);

        Arc2.AgeTransform.Visible = false;
        Line2.AgeTransform.Visible = true;
        Line1.Thickness = StandardLineThickness;
        Line2.Thickness = StandardLineThickness;

		Color color = GuiTechnologyLink.Color;
		Line1.TintColor = color;
		Line2.TintColor = color;
		Arc1.TintColor = color;

		// With different radii, Line1 leaves the inner technology and Line2 reaches the outer one,
		// each stopping TechnologyBorderRadius short of it. The arc joining them sits a sixth of a
		// ring inside the midpoint: min 0.4, max 0.6 and interradius 0.1 give 0.5 - 0.0167 =
		// 0.4833.
		if (minRadius != maxRadius)
		{
			float radiusArc1 = 0.5f * (minRadius + maxRadius) - 0.16666666f * interradius;

			Line1.Angle = firstAngle;
			Line1.MinRadius = minRadius + TechnologyLinkItem2.TechnologyBorderRadius;
			Line1.MaxRadius = radiusArc1;

			Arc1.MinAngle = Mathf.Min(firstAngle, secondAngle);
			Arc1.MaxAngle = Mathf.Max(firstAngle, secondAngle);
			Arc1.Radius = radiusArc1;

			Line2.Angle = secondAngle;
			Line2.MinRadius = radiusArc1;
			Line2.MaxRadius = maxRadius - TechnologyLinkItem2.TechnologyBorderRadius;
		}
		else
		{
            // With equal radii, the arc sits a third of a ring further in, and both lines run
            // outward from it to just inside the technologies: min 0.5 and interradius 0.1 give an
            // arc at 0.4667.
            float arc1Radius = minRadius - 0.3333333f * interradius;

			Line1.Angle = firstAngle;
			Line1.MinRadius = arc1Radius;
			Line1.MaxRadius = minRadius - TechnologyBorderRadius;

			Arc1.MinAngle = firstAngle;
			Arc1.MaxAngle = secondAngle;
			Arc1.Radius = arc1Radius;

			Line2.Angle = secondAngle;
			Line2.MinRadius = arc1Radius;
			Line2.MaxRadius = minRadius - TechnologyBorderRadius;
		}

		// The four points trace the path in order: the technology end of Line1, its arc end,
		// then the arc end and the far end of Line2; the spark walks them one after the other.
		float[] angles = new float[4];
		float[] radiuses = new float[4];

		angles[0] = Line1.Angle;
		// In the equal-radius case Line1 is drawn from the arc outward, so its min and max are
		// swapped here to keep the spark starting at the technology.
		radiuses[0] = (minRadius != maxRadius) ? Line1.MinRadius : Line1.MaxRadius;
		angles[1] = Line1.Angle;
		radiuses[1] = (minRadius != maxRadius) ? Line1.MaxRadius : Line1.MinRadius;
		angles[2] = Line2.Angle;
		radiuses[2] = Line2.MinRadius;
		angles[3] = Line2.Angle;
		radiuses[3] = Line2.MaxRadius;

		this.Spark.Bind(color, angles, radiuses, zoomController);
	}

	public void Animate()
	{
		if (this.GuiTechnologyLink.TechnologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeCostReduction)
		{
			this.Spark.Animate();
		}
	}

	public void BindExclusionLine(GuiTechnologyLink2 guiTechnologyLink, float radius, float minAngle, float maxAngle, float interradius, GuiValueController zoomController)
	{
		this.Bind(guiTechnologyLink, zoomController);
		Arc2.AgeTransform.Visible = true;
		Line2.AgeTransform.Visible = false;
		Line1.Thickness = ExclusionLineThickness;

		Color color = GuiTechnologyLink.Color;
		Line1.TintColor = color;
		Arc1.TintColor = color;
		Arc2.TintColor = color;

		float radDel = 0.12f * interradius;
		Line1.Angle = 0.5f * (minAngle + maxAngle);
		Line1.MinRadius = radius - 0.5f * radDel;
		Line1.MaxRadius = radius + 0.5f * radDel;

		// angleDelt1 is the angle in degrees whose arc length at radius*782 equals twice
		// ExclusionEdgeRadius. The arcs stop that far from each end, leaving a quarter of it on
		// either side of the tick. For radius 0.5 this gives 12*57.2958/391 ≈ 1.76° and 0.44°.
		float angleDelt1 = ExclusionEdgeRadius * 2 * Mathf.Rad2Deg / (radius * 782);
		float angleDelt2 = angleDelt1 / 4;
		Arc1.MinAngle = minAngle + angleDelt1;
		Arc1.MaxAngle = Line1.Angle - angleDelt2;
		Arc1.Radius = radius;
		Arc2.MinAngle = Line1.Angle + angleDelt2;
		Arc2.MaxAngle = maxAngle - angleDelt1;
		Arc2.Radius = radius;

		this.Spark.AgeTransform.Visible = false;
	}

	public void Unbind()
	{
		if (this.GuiTechnologyLink != null)
		{
			if (this.GuiTechnologyLink.TechnologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeCostReduction)
			{
				this.Spark.Unbind();
			}
		}
		this.GuiTechnologyLink = null;
	}

	private void Bind(GuiTechnologyLink2 guiTechnologyLink, GuiValueController zoomController)
	{
		this.GuiTechnologyLink = guiTechnologyLink;
	}
}
