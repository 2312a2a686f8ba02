// Stand-in for the framework's GUI: the base behaviour of widgets, giving them their AgeTransform.
using System.Collections;
using UnityEngine;

public class GuiBehaviour : MonoBehaviour
{
	private AgeTransform ageTransform;

	public AgeTransform AgeTransform
	{
		get
		{
			if (this.ageTransform == null)
			{
				this.ageTransform = this.GetComponent<AgeTransform>();
				if (this.ageTransform == null)
				{
					this.ageTransform = this.gameObject.AddComponent<AgeTransform>();
				}
			}

			return this.ageTransform;
		}
	}

	protected virtual void Awake()
	{
	}

	protected virtual IEnumerator Start()
	{
		yield break;
	}

	protected virtual void OnDestroy()
	{
	}
}
