// Stand-in for the framework's GUI: the base of interactive controls keeps the callbacks set on it.
using UnityEngine;

public class AgeControl : MonoBehaviour
{
	private AgeTransform ageTransform;

	public AgeTransform AgeTransform
	{
		get
		{
			if (this.ageTransform == null)
			{
				this.ageTransform = this.GetComponent<AgeTransform>();
			}

			return this.ageTransform;
		}
	}

	public bool PropagateInteraction { get; set; }


	public GameObject OnMouseEnterObject { get; set; }

	public string OnMouseEnterMethod { get; set; }

	public GameObject OnMouseLeaveObject { get; set; }

	public string OnMouseLeaveMethod { get; set; }

	public GameObject OnDoubleClickObject { get; set; }

	public string OnDoubleClickMethod { get; set; }

	public virtual void OnResetInteraction()
	{
		this.Hovered = false;
	}

	public void SimulateHover(bool hover)
	{
		this.Hovered = hover;
	}

	protected void InvokeCallback(GameObject target, string method)
	{
		if (target != null && !string.IsNullOrEmpty(method))
		{
			target.SendMessage(method, this.gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}

	public bool Visible
	{
		get
		{
			return this.AgeTransform != null && this.AgeTransform.Visible;
		}
		set
		{
			if (this.AgeTransform != null)
			{
				this.AgeTransform.Visible = value;
			}
		}
	}

	public bool Enable
	{
		get
		{
			return this.AgeTransform != null && this.AgeTransform.Enable;
		}
		set
		{
			if (this.AgeTransform != null)
			{
				this.AgeTransform.Enable = value;
			}
		}
	}

	public bool Hovered { get; set; }
}
