/*
 * Shakes a camera transform by offsetting it randomly around its Awake-time local position. The
 * amplitude falls linearly in the ground battle viewer's time, and shaking stops while that
 * viewer's time scale is not positive. The constructor makes the most recently created instance
 * the static Instance.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
    [SerializeField]
    private Transform camTfm;

    public static ScreenShake Instance { get; private set; }
    
    public ScreenShake()
    {
        Instance = this;
    }

    private Vector3 initCamLocalPosition;

    private float shakeAmount;

    private float shakeDecreaseSpeed;

    public void Shake(float shakeAmount, float shakeDuration)
    {
        this.shakeAmount = shakeAmount;
        // The decay rate spreads the amplitude over the duration; amount 0.5 over 2 seconds falls
        // by 0.25 per second.
        this.shakeDecreaseSpeed = shakeAmount / shakeDuration;
    }

    private void Awake()
    {
        initCamLocalPosition = camTfm.localPosition;
    }

    private void Update()
    {
        if (shakeAmount == 0)
        {
            return;
        }

        if (GroundBattleViewer.Instance.TimeScale <= 0)
        {
            return;
        }

        camTfm.localPosition = initCamLocalPosition + Random.insideUnitSphere * shakeAmount;

        shakeAmount -= GroundBattleViewer.Instance.DeltaTime * shakeDecreaseSpeed;

        if (shakeAmount <= 0f)
        {
            // Snaps the camera back to its resting position once the amplitude has run out.
            camTfm.localPosition = initCamLocalPosition;
        }
    }
}
