// Stand-in for the framework's GUI layout node: an AgeTransform keeps its rectangle, visibility and children in memory; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class AgeTransform : MonoBehaviour
{
	private bool visible = true;
	private bool enable = true;
	private Rect position;
	private AgeTooltip ageTooltip;
	private List<AgeTransform> children;

	public delegate void RefreshTableItem<T>(AgeTransform tableItem, T data, int index);

	public bool Visible
	{
		get
		{
			return this.visible;
		}
		set
		{
			this.visible = value;
		}
	}

	public bool Enable
	{
		get
		{
			return this.enable;
		}
		set
		{
			this.enable = value;
		}
	}

	public float X
	{
		get
		{
			return this.position.x;
		}
		set
		{
			this.position.x = value;
		}
	}

	public float Y
	{
		get
		{
			return this.position.y;
		}
		set
		{
			this.position.y = value;
		}
	}

	public float Width
	{
		get
		{
			return this.position.width;
		}
		set
		{
			this.position.width = value;
		}
	}

	public float Height
	{
		get
		{
			return this.position.height;
		}
		set
		{
			this.position.height = value;
		}
	}

	public float CenterX
	{
		get
		{
			return this.position.x + (this.position.width * 0.5f);
		}
		set
		{
			this.position.x = value - (this.position.width * 0.5f);
		}
	}

	public float CenterY
	{
		get
		{
			return this.position.y + (this.position.height * 0.5f);
		}
		set
		{
			this.position.y = value - (this.position.height * 0.5f);
		}
	}

	public Rect Position
	{
		get
		{
			return this.position;
		}
		set
		{
			this.position = value;
		}
	}

	public float Alpha { get; set; } = 1f;

	public float UniformScale { get; set; } = 1f;

	public float FadeOnDisableFactor { get; set; } = 0.5f;

	public float PixelMarginLeft { get; set; }

	public float PixelMarginRight { get; set; }

	public float PixelMarginTop { get; set; }

	public float PixelMarginBottom { get; set; }

	public float PixelOffsetLeft { get; set; }

	public float PixelOffsetRight { get; set; }

	public float PixelOffsetTop { get; set; }

	public float PixelOffsetBottom { get; set; }

	public float PercentLeft { get; set; }

	public float PercentRight { get; set; }

	public float PercentTop { get; set; }

	public float PercentBottom { get; set; }

	public bool AttachLeft { get; set; }

	public bool AttachRight { get; set; }

	public bool AttachTop { get; set; }

	public bool AttachBottom { get; set; }

	public bool CoversMouse { get; set; }

	public bool StrictVisibility { get; set; }

	public bool PixelPerfect { get; set; }

	public bool IsTable { get; set; }

	public bool LocalMatrix { get; set; }

	public bool FixedSize { get; set; }

	public bool DirtyPosition { get; set; }

	public bool ModifiersRunning { get; set; }

	public AgeTooltip AgeTooltip
	{
		get
		{
			if (this.ageTooltip == null)
			{
				this.ageTooltip = this.GetComponent<AgeTooltip>();
			}

			return this.ageTooltip;
		}
		set
		{
			this.ageTooltip = value;
		}
	}

	public AgeModifierSet AgeFirstModifierSet
	{
		get
		{
			return this.GetComponent<AgeModifierSet>();
		}
	}

	public AgeTransform Parent
	{
		get
		{
			if (this.transform.parent == null)
			{
				return null;
			}

			return this.transform.parent.GetComponent<AgeTransform>();
		}
	}

	// The same list while the children stay as they are (screens read it each frame); a new one once
	// they change, so a list a caller holds still shows the children it was taken with.
	public List<AgeTransform> Children
	{
		get
		{
			if (this.children == null || !this.ChildrenAreListed())
			{
				this.children = new List<AgeTransform>();
				for (int index = 0; index < this.transform.childCount; index++)
				{
					AgeTransform child = this.transform.GetChild(index).GetComponent<AgeTransform>();
					if (child != null)
					{
						this.children.Add(child);
					}
				}
			}

			return this.children;
		}
	}

	public IAgeScreen Screen
	{
		get
		{
			AgeTransform current = this;
			while (current != null)
			{
				IAgeScreen screen = current.GetComponent<AgeScreen>();
				if (screen != null)
				{
					return screen;
				}

				current = current.Parent;
			}

			return null;
		}
	}

	public bool IsVisibleInHierarchy()
	{
		for (AgeTransform current = this; current != null; current = current.Parent)
		{
			if (!current.Visible)
			{
				return false;
			}
		}

		return true;
	}

	public Rect GetGlobalPosition()
	{
		Rect global = this.position;
		for (AgeTransform parent = this.Parent; parent != null; parent = parent.Parent)
		{
			global.x += parent.X;
			global.y += parent.Y;
		}

		return global;
	}

	public void SetPolarCoordinates(float angle, float radius, bool pixelRadius = true)
	{
		float radians = angle * Mathf.Deg2Rad;
		this.CenterX = Mathf.Cos(radians) * radius;
		this.CenterY = Mathf.Sin(radians) * radius;
	}

	public void ComputeExtents(float parentWidth = 0f, float parentHeight = 0f)
	{
	}

	public void ArrangeChildren(bool refreshChildren = true, bool forceUpdateTransform = true)
	{
	}

	public void CenterOnParentHorizontally()
	{
		AgeTransform parent = this.Parent;
		if (parent != null)
		{
			this.X = (parent.Width - this.Width) * 0.5f;
		}
	}

	public void CenterOnParentVertically()
	{
		AgeTransform parent = this.Parent;
		if (parent != null)
		{
			this.Y = (parent.Height - this.Height) * 0.5f;
		}
	}

	public void FitToLastVisibleChildVertically()
	{
		float bottom = 0f;
		foreach (AgeTransform child in this.Children)
		{
			if (child.Visible)
			{
				bottom = Mathf.Max(bottom, child.Y + child.Height);
			}
		}

		this.Height = bottom + this.PixelMarginBottom;
	}

	public void FitToLastVisibleChildHorizontally()
	{
		float right = 0f;
		foreach (AgeTransform child in this.Children)
		{
			if (child.Visible)
			{
				right = Mathf.Max(right, child.X + child.Width);
			}
		}

		this.Width = right + this.PixelMarginRight;
	}

	public void StartAllModifiers(bool forward = true, bool recursive = true)
	{
	}

	public void ResetAllModifiers(bool toStart = true, bool recursive = true, bool resetToStartValues = true)
	{
		this.ModifiersRunning = false;
	}

	// forceVisible: reset even while the transform is hidden.
	public void ResetAllModifiers(bool forceVisible)
	{
		this.ModifiersRunning = false;
	}

	public void PrimitiveCleanGUI(AgeCleanFlags flags)
	{
	}

	public AgeTransform InstantiateChild(Transform prefab, string name = "Child")
	{
		Transform instance = Object.Instantiate<Transform>(prefab);
		instance.name = name;
		instance.SetParent(this.transform, false);
		AgeTransform child = instance.GetComponent<AgeTransform>();
		if (child == null)
		{
			child = instance.gameObject.AddComponent<AgeTransform>();
		}

		return child;
	}

	// A prefab given as a game object (or as a loaded asset): its transform is the template; with none, an empty child is made.
	public AgeTransform InstantiateChild(Object prefab, string name = "Child")
	{
		Transform template = prefab as Transform;
		if (template == null && prefab is GameObject)
		{
			template = ((GameObject)prefab).transform;
		}

		if (template == null && prefab is Component)
		{
			template = ((Component)prefab).transform;
		}

		if (template != null)
		{
			return this.InstantiateChild(template, name);
		}

		GameObject gameObject = new GameObject(name);
		gameObject.transform.SetParent(this.transform, false);
		return gameObject.AddComponent<AgeTransform>();
	}

	public T InstantiateChild<T>(Transform prefab, string name = "Child") where T : Component
	{
		AgeTransform child = this.InstantiateChild(prefab, name);
		T component = child.GetComponent<T>();
		if (component == null)
		{
			component = child.gameObject.AddComponent<T>();
			Cyrotor.Unity.Gui.GuiPrefab.Fill(component);
		}

		return component;
	}

	public void ReserveChildren(int count, Transform prefab, string name)
	{
		List<AgeTransform> children = this.Children;
		for (int index = children.Count; index < count; index++)
		{
			children.Add(this.InstantiateChild(prefab, name + index));
		}

		for (int index = 0; index < children.Count; index++)
		{
			children[index].Visible = index < count;
		}
	}

	public void DestroyAllChildren()
	{
		foreach (AgeTransform child in this.Children)
		{
			child.transform.SetParent(null, false);
			Object.Destroy(child.gameObject);
		}
	}

	public void RefreshChildrenIList<T>(IList<T> list, RefreshTableItem<T> refreshItem, bool hideUnused = true, bool strict = false)
	{
		List<AgeTransform> children = this.Children;
		int count = (list == null) ? 0 : list.Count;
		for (int index = 0; index < children.Count; index++)
		{
			if (index < count)
			{
				children[index].Visible = true;
				refreshItem(children[index], list[index], index);
			}
			else if (hideUnused)
			{
				children[index].Visible = false;
			}
		}
	}

	public void RefreshChildrenArray<T>(T[] array, RefreshTableItem<T> refreshItem, bool hideUnused = true, bool strict = false)
	{
		this.RefreshChildrenIList<T>(array, refreshItem, hideUnused, strict);
	}

	public void RefreshChildrenIDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, RefreshTableItem<KeyValuePair<TKey, TValue>> refreshItem, bool hideUnused = true, bool strict = false)
	{
		List<KeyValuePair<TKey, TValue>> pairs = new List<KeyValuePair<TKey, TValue>>();
		if (dictionary != null)
		{
			pairs.AddRange(dictionary);
		}

		this.RefreshChildrenIList(pairs, refreshItem, hideUnused, strict);
	}

	public AgeChildList<T> GetChildren<T>()
	{
		return this.GetChildren<T>(true, false);
	}

	public AgeChildList<T> GetChildren<T>(bool includeHidden)
	{
		return this.GetChildren<T>(includeHidden, false);
	}

	// Components of type T on the children; with recurse, on all descendants in depth-first order.
	public AgeChildList<T> GetChildren<T>(bool includeInactive = true, bool recurse = false)
	{
		AgeChildList<T> result = new AgeChildList<T>();
		foreach (AgeTransform child in this.Children)
		{
			if (includeInactive || child.Visible)
			{
				T component = child.GetComponent<T>();
				if (component != null)
				{
					result.Add(component);
				}

				if (recurse)
				{
					result.AddRange(child.GetChildren<T>(includeInactive, true));
				}
			}
		}

		return result;
	}

	public AgeControl AgeControl
	{
		get
		{
			return this.GetComponent<AgeControl>();
		}
	}

	public AgePrimitive AgePrimitive
	{
		get
		{
			return this.GetComponent<AgePrimitive>();
		}
	}

	public AgeModifierSet[] AgeModifierSets
	{
		get
		{
			return this.GetComponents<AgeModifierSet>();
		}
	}

	public float Right
	{
		get
		{
			return this.X + this.Width;
		}
		set
		{
			this.Width = value - this.X;
		}
	}

	public float Bottom
	{
		get
		{
			return this.Y + this.Height;
		}
	}

	public bool Anchored { get; set; } = true;

	public AgeTableArrangement Arrangement { get; set; }

	public AgePivotMode PivotMode { get; set; }

	public bool AutoResizeWidth { get; set; }

	public bool AutoResizeHeight { get; set; }

	public bool FadeOnDisable { get; set; } = true;

	public float HorizontalSpacing { get; set; }

	public float VerticalSpacing { get; set; }

	public float HorizontalMargin { get; set; }

	public float VerticalMargin { get; set; }

	public float PolarSpacing { get; set; }

	public float PolarStartAngle { get; set; }

	public float TiltAngle { get; set; }

	public int SecondOrder { get; set; }

	public int GetVisibleChildrenCount()
	{
		int count = 0;
		foreach (AgeTransform child in this.Children)
		{
			if (child.Visible)
			{
				count++;
			}
		}

		return count;
	}

	public void OnResetInteraction()
	{
		foreach (AgeControl control in this.GetComponentsInChildren<AgeControl>())
		{
			control.OnResetInteraction();
		}
	}

	// Orders the children by their second order key.
	public void Sort()
	{
		List<AgeTransform> children = this.Children;
		children.Sort((left, right) => left.SecondOrder.CompareTo(right.SecondOrder));
		for (int index = 0; index < children.Count; index++)
		{
			children[index].transform.SetSiblingIndex(index);
		}
	}

	private bool ChildrenAreListed()
	{
		int listed = 0;
		for (int index = 0; index < this.transform.childCount; index++)
		{
			AgeTransform child = this.transform.GetChild(index).GetComponent<AgeTransform>();
			if (child != null)
			{
				if (listed >= this.children.Count || this.children[listed] != child)
				{
					return false;
				}

				listed++;
			}
		}

		return listed == this.children.Count;
	}
}
