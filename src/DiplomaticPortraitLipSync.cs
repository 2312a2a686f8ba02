using UnityEngine;

/// <summary>
/// Lip-sync of a leader portrait in diplomacy: it keeps the dialogue it was last asked to play.
/// </summary>
public class DiplomaticPortraitLipSync : MonoBehaviour
{
	public DiplomaticDialogueType CurrentDialogueType { get; private set; }

	public DiplomaticLipSyncAttitudeType CurrentAttitude { get; private set; }

	public bool IsPlaying { get; private set; }

	public bool Loop { get; private set; }

	public void PlayDialogue(DiplomaticDialogueType dialogueType, bool play, bool loop, DiplomaticLipSyncAttitudeType attitude)
	{
		this.CurrentDialogueType = dialogueType;
		this.IsPlaying = play;
		this.Loop = loop;
		if (attitude != DiplomaticLipSyncAttitudeType.Unset)
		{
			this.CurrentAttitude = attitude;
		}
	}
}
