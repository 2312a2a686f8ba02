/*
 * Plays one ground-battle effect. Init tints its sprites and light with the opponent colour and
 * randomizes flip, animation speed, horizontal position and scale. It then starts the animation
 * after a delay on the viewer's clock. Audio requested by animation events is deferred to
 * LateUpdate and posted through the audio service.
 */
using UnityEngine;
using System.Collections;
using Cyrotor.Unity.Audio;

public class GroundBattleVFX : MonoBehaviour {

	#region Visual serialized fields

	[SerializeField]
	private SpriteRenderer[] playerSpriteRenderers;

	[SerializeField]
	[UnityEngine.Serialization.FormerlySerializedAs ("light")]
	private Light pointLight;

	/// <summary>
	/// An empty parameter or trigger name skips that animator call.
	/// </summary>
	[SerializeField]
	private string animSpeedMultiplierParam = "SpeedMultiplier";

	[SerializeField]
	private string animStartTrigger = "StartAnim";

	/// <summary>
	/// Radius of the random offset in the x-z plane applied in Init.
	/// </summary>
	[SerializeField]
	private float positionOffsetMax;

	/// <summary>
	/// Equal min and max, as in the defaults, give a fixed value.
	/// </summary>
	[SerializeField]
	private float scaleMax = 1f;

	[SerializeField]
	private float scaleMin = 1f;

	[SerializeField]
	private float speedMultiplierMax = 1f;

	[SerializeField]
	private float speedMultiplierMin = 1f;

	[SerializeField]
	private SpriteRenderer[] xFlippableSpriteRenderers; 

	#endregion

	private Transform tfm;
	private Animator animator;
	private IAudioService audioManager;
	private AudioEmitter audioEmitter;
	private GroundBattleTerrainRenderer groundBattleRenderer;
	private AudioMaterial audioMaterialToPlay;

	public GroundBattleTerrainRenderer GroundBattleRenderer
	{
		get
		{
			return this.groundBattleRenderer;
		}
	}

	/// <summary>
	/// Awake must have run first, since Init uses the cached transform and animator. The random
	/// offset is added to the current position, so the spawn position must be set before the call.
	/// </summary>
	public virtual void Init (GroundBattleTerrainRenderer groundBattleRenderer, GroundBattleOpponent opponent, float delay = 0.0f)
	{
		this.groundBattleRenderer = groundBattleRenderer;
		Color opponentColor = GroundBattleViewer.Instance.GetOpponentUnitColor (opponent);
		for (int i = 0; i < this.playerSpriteRenderers.Length; i++)
		{
			SpriteRenderer sr = this.playerSpriteRenderers [i];
			sr.color = opponentColor;
		}
		if (this.pointLight != null)
		{
			this.pointLight.color = opponentColor;
		}
		for (int i = 0; i < this.xFlippableSpriteRenderers.Length; i++)
		{
			SpriteRenderer sr = this.xFlippableSpriteRenderers [i];
			// Each flippable sprite is flipped with roughly even odds.
			sr.flipX = Random.Range (0.0f, 1.0f) > 0.5f;
		}
		if (!string.IsNullOrEmpty(this.animSpeedMultiplierParam))
		{
			this.animator.SetFloat (this.animSpeedMultiplierParam, Random.Range (this.speedMultiplierMin, this.speedMultiplierMax));
		}
		Vector2 offset = (Vector2)Random.insideUnitCircle * this.positionOffsetMax;
		this.tfm.position = this.tfm.position + new Vector3(offset.x, 0.0f, offset.y);
		this.tfm.localScale = Random.Range(this.scaleMin, this.scaleMax) * Vector3.one;

		this.StartCoroutine (this.PlayCoroutine(delay));
	}

	public void OnPlayAudioMaterialAnimEvent (AudioMaterial audioMaterial)
	{
		this.audioMaterialToPlay = audioMaterial;
	}

	/// <summary>
	/// Stops a pending delayed start; an animation that has already started is not affected.
	/// </summary>
	public void ForceExit()
	{
		this.StopAllCoroutines();
	}

	protected virtual void DoPlay()
	{
		if (!string.IsNullOrEmpty (this.animStartTrigger))
		{
			this.animator.SetTrigger (this.animStartTrigger);
		}
	}
	
	#region Private coroutines
	
	private IEnumerator PlayCoroutine (float delay)
	{
		yield return new WaitForGroundBattleViewerSeconds (delay);

		this.DoPlay ();
	}
	
	#endregion

	private void DoPlayAudioMaterial(AudioMaterial audioMaterial)
	{
		if (audioMaterial == null || this.audioEmitter == null)
		{
			return;
		}
		// The audio service is looked up on first use, and posting is skipped if none is
		// registered.
		if (this.audioManager == null)
		{
			this.audioManager = Cyrotor.Unity.Framework.Services.GetService<IAudioService> ();
		}
		if (this.audioManager != null)
		{
			this.audioManager.PostEvent (audioMaterial, this.audioEmitter.AudioEntityGUID);
		}
	}

	private void Awake ()
	{
		this.tfm = GetComponent<Transform>();
		this.animator = GetComponent<Animator>();
		this.audioEmitter = GetComponent<AudioEmitter>();
	}

	private void LateUpdate ()
	{
		if (this.audioMaterialToPlay != null)
		{
			this.DoPlayAudioMaterial (this.audioMaterialToPlay);
			this.audioMaterialToPlay = null;
		}
	}
}
