using UnityEngine;

/// <summary>
/// Shows an animated 3D portrait (a hero, a faction leader) in a GUI frame; it keeps the model it is
/// bound to and the empires it stands between.
/// </summary>
public class AnimatedPortraitDisplay : GuiBehaviour
{
	public GameObject Model { get; private set; }

	public Hero Hero { get; private set; }

	public bool LoopPose { get; private set; }

	public bool Animated { get; private set; }

	public Empire MyEmpire { get; private set; }

	public Empire OtherEmpire { get; private set; }

	public AnimatedPortrait Portrait { get; protected set; }

	public bool IsBinded
	{
		get
		{
			return this.Model != null;
		}
	}

	public void Bind(GameObject model, Hero hero = null, bool loopPose = true, bool animated = true, object animationContext = null, Empire myEmpire = null, Empire otherEmpire = null)
	{
		this.Model = model;
		this.Hero = hero;
		this.LoopPose = loopPose;
		this.Animated = animated;
		this.MyEmpire = myEmpire;
		this.OtherEmpire = otherEmpire;
		this.Portrait = (model != null) ? new AnimatedPortrait(model) : null;
	}

	public void Unbind()
	{
		this.Model = null;
		this.Hero = null;
		this.MyEmpire = null;
		this.OtherEmpire = null;
		this.Portrait = null;
	}
}
