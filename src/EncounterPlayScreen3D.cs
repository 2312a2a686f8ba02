/*
 * Hosts the play containers of both sides of an encounter on one screen. OnShow stores the client
 * and tutorial prefix, binds the player containers to the player group with the enemy as the
 * opposing group and, when an enemy group exists, binds the enemy containers mirrored with the
 * roles swapped, then lays out the frame and shows the containers. OnHide and Refresh walk the
 * same containers, and the enemy ones are only touched when EnemyEncounterGroup is non-null. A
 * resolution change rebuilds everything by hiding and showing again with the stored arguments.
 */
using Cyrotor.Extensions;
using UnityEngine;

public class EncounterPlayScreen3D : AgePrimitive
{
	/// <summary>
	/// Number of flotilla slots; each position array below holds one entry per slot.
	/// </summary>
	public const int MaxFlotillas = 3;

	/// <summary>
	/// Vertical centers of the three slots as fractions of a container's height: 0.18 of 600 is
	/// 108.
	/// </summary>
	public static readonly float[] FlotillaPositions = new float[]
	{
		0.18f,
		0.5f,
		0.82f
	};

	/// <summary>
	/// Used by mirrored containers; it holds the same values, so mirrored and unmirrored slots line
	/// up.
	/// </summary>
	public static readonly float[] FlotillaPositionsMirrored = new float[]
	{
		0.18f,
		0.5f,
		0.82f
	};

	public AgeTransform Frame;

	public AgeTransform FrameAnchor;

	public EncounterPlayContainer[] PlayerEncounterPlayContainers;

	public EncounterPlayContainer[] EnemyEncounterPlayContainers;

	public AgePrimitive PlayerCitadelFeedback;

	public AgePrimitive EnemyCitadelFeedback;

	public Vector2 PositionInViewport = new Vector2(0.5f, 0.5f);

	private AgeScreen ageScreen;

	public EncounterGroup PlayerEncounterGroup { get; set; }

	public EncounterGroup EnemyEncounterGroup { get; set; }

	public bool UseSetup { get; set; }

	public AgeScreen AgeScreen
	{
		get
		{
			if (this.ageScreen == null)
			{
				// The screen is cached on first use and asserted to be an AgeScreen.
				this.ageScreen = (base.AgeTransform.Screen as AgeScreen);
			}
			Age.AssertNotNull(this.ageScreen);
			return this.ageScreen;
		}
	}

	public GuiWindow Client { get; private set; }

	public string TutorialKeyPrefix { get; set; }

	public void OnShow(GuiWindow client, EncounterGroup playerEncounterGroup, EncounterGroup enemyEncounterGroup, bool useSetup, string tutorialKeyPrefix)
	{
		this.Client = client;
		this.TutorialKeyPrefix = tutorialKeyPrefix;
		// Client is stored first because BindEncounterGroup passes this.Client on to every
		// container.
		this.BindEncounterGroup(playerEncounterGroup, enemyEncounterGroup, useSetup, this.TutorialKeyPrefix);
		// The frame is laid out after binding so the citadel feedback reads the newly bound
		// groups.
		this.UpdateFrame();
		for (int i = 0; i < this.PlayerEncounterPlayContainers.Length; i++)
		{
			this.PlayerEncounterPlayContainers[i].OnShow();
		}
		if (this.EnemyEncounterGroup != null)
		{
			for (int j = 0; j < this.EnemyEncounterPlayContainers.Length; j++)
			{
				this.EnemyEncounterPlayContainers[j].OnShow();
			}
		}
	}

	public void OnHide()
	{
		for (int i = 0; i < this.PlayerEncounterPlayContainers.Length; i++)
		{
			this.PlayerEncounterPlayContainers[i].OnHide();
		}
		if (this.EnemyEncounterGroup != null)
		{
			for (int j = 0; j < this.EnemyEncounterPlayContainers.Length; j++)
			{
				this.EnemyEncounterPlayContainers[j].OnHide();
			}
		}
	}

	public void Refresh()
	{
		this.UpdateFrame();
		for (int i = 0; i < this.PlayerEncounterPlayContainers.Length; i++)
		{
			this.PlayerEncounterPlayContainers[i].Refresh();
		}
		if (this.EnemyEncounterGroup != null)
		{
			for (int j = 0; j < this.EnemyEncounterPlayContainers.Length; j++)
			{
				this.EnemyEncounterPlayContainers[j].Refresh();
			}
		}
	}

	public void BindEncounterGroup(EncounterGroup playerEncounterGroup, EncounterGroup enemyEncounterGroup, bool useSetup, string tutorialKeyPrefix)
	{
		this.PlayerEncounterGroup = playerEncounterGroup;
		this.EnemyEncounterGroup = enemyEncounterGroup;
		this.UseSetup = useSetup;
		for (int i = 0; i < this.PlayerEncounterPlayContainers.Length; i++)
		{
			EncounterPlayContainer playerPlayContainer = this.PlayerEncounterPlayContainers[i];
			GuiWindow client = this.Client;
			EncounterPlayScreen3D screen3D = this;
			EncounterGroup encounterGroup = this.PlayerEncounterGroup;
			EncounterGroup opposingEncounterGroup = this.EnemyEncounterGroup;
			bool mirrored = false;
			bool useSetup2 = useSetup;
			string tutorialKeyPrefix2 = tutorialKeyPrefix;
			// Player containers are never mirrored and get no custom play definition.
			playerPlayContainer.Bind(client, screen3D, encounterGroup, opposingEncounterGroup, mirrored, useSetup2, null, tutorialKeyPrefix2);
		}
		if (this.EnemyEncounterGroup != null)
		{
			for (int j = 0; j < this.EnemyEncounterPlayContainers.Length; j++)
			{
				EncounterPlayContainer enemyPlayContainer = this.EnemyEncounterPlayContainers[j];
				GuiWindow client2 = this.Client;
				EncounterPlayScreen3D screen3D2 = this;
				EncounterGroup encounterGroup2 = this.EnemyEncounterGroup;
				EncounterGroup opposingEncounterGroup2 = this.PlayerEncounterGroup;
				string tutorialKeyPrefix2 = tutorialKeyPrefix;
				bool useSetup2 = useSetup;
				// Enemy containers swap the roles of the two groups and are always mirrored.
				enemyPlayContainer.Bind(client2, screen3D2, encounterGroup2, opposingEncounterGroup2, true, useSetup2, null, tutorialKeyPrefix2);
			}
		}
	}

	protected override void UpdateRenderData()
	{
		this.textureId = AgeAssetDataId.Invalid;
		base.UpdateRenderData();
		base.UpdatePositionAndSizeIfNeeded();
	}

	protected virtual void OnScreenResolutionChange(AgeScreen.ResolutionMessage message)
	{
		// Rebuilds only when the screen is visible and has been bound to a player group.
		if (base.AgeTransform.IsVisibleInHierarchy() && this.PlayerEncounterGroup != null)
		{
			this.OnHide();
			this.OnShow(this.Client, this.PlayerEncounterGroup, this.EnemyEncounterGroup, this.UseSetup, this.TutorialKeyPrefix);
		}
	}

	private void UpdateFrame()
	{
		if (this.Frame != null)
		{
			AgePrimitiveCurve component = this.Frame.GetComponent<AgePrimitiveCurve>();
			AgePrimitiveCurve.CurvePoint point = default(AgePrimitiveCurve.CurvePoint);
			// The frame's corners come from percentages of the width: PercentLeft 10 with width
			// 1000 gives x 100. Points 0 and 1 sit at y 0, points 2 and 3 at full height, with 0
			// and 3 at the left and 1 and 2 at the right.
			point.Position.x = this.FrameAnchor.PercentLeft * base.AgeTransform.Width * 0.01f;
			point.Position.y = 0f;
			component.SetPointAt(0, point);
			point.Position.x = this.FrameAnchor.PercentRight * base.AgeTransform.Width * 0.01f;
			component.SetPointAt(1, point);
			point.Position.y = base.AgeTransform.Height;
			component.SetPointAt(2, point);
			point.Position.x = this.FrameAnchor.PercentLeft * base.AgeTransform.Width * 0.01f;
			component.SetPointAt(3, point);
		}
		// The player side's feedback is anchored to the frame's left edge and the enemy's to its
		// right edge.
		this.UpdateCitadelFeedback(this.PlayerCitadelFeedback, this.PlayerEncounterGroup, true);
		this.UpdateCitadelFeedback(this.EnemyCitadelFeedback, this.EnemyEncounterGroup, false);
	}

	private void UpdateCitadelFeedback(AgePrimitive citadelFeedback, EncounterGroup encounterGroup, bool left)
	{
		if (citadelFeedback != null && encounterGroup != null)
		{
			bool hasFiringCitadel = false;
			// The feedback is shown only if at least one citadel can fire in space battle; with no
			// citadels it stays hidden.
			for (int i = 0; i < encounterGroup.Citadels.Count; i++)
			{
				if (encounterGroup.Citadels[i].Citadel.CanFireInSpaceBattle)
				{
					hasFiringCitadel = true;
					break;
				}
			}
			citadelFeedback.AgeTransform.Visible = hasFiringCitadel;
			if (citadelFeedback.AgeTransform.Visible)
			{
				citadelFeedback.TintColor = encounterGroup.Leader.Empire.Color;
				if (this.Frame != null)
				{
					AgePrimitiveCurve component = this.Frame.GetComponent<AgePrimitiveCurve>();
					// Uses the x of frame point 0 for the left side or point 1 for the right. On
					// the right the widget ends a margin inside the edge: x 900, margin 10 and
					// width 50 give 840.
					AgePrimitiveCurve.CurvePoint pointAt = component.GetPointAt((!left) ? 1 : 0);
					float feedbackX = pointAt.Position.x;
					if (left)
					{
						feedbackX += citadelFeedback.AgeTransform.PixelMarginBottom;
					}
					else
					{
						feedbackX -= citadelFeedback.AgeTransform.PixelMarginBottom + citadelFeedback.AgeTransform.Width;
					}
					citadelFeedback.AgeTransform.X = feedbackX;
				}
			}
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Fixed-size transforms keep their texture when the high-definition scale changes.
		if (base.AgeTransform != null && !base.AgeTransform.FixedSize)
		{
			this.DirtyTexture = true;
		}
	}
}
