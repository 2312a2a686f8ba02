#region

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;


using UnityEngine;
using Application = UnityEngine.Application;

#endregion

/// <summary>
/// Placer of the background plane
/// </summary>
[ExecuteInEditMode]
public class MainMenuBackgroundCirclePlacer : Cyrotor.Unity.Framework.Behaviour
{
    #region Fields

    public bool RunInEditMode;

    [SerializeField]
    private bool showGizmo;

    /// <summary>
    /// The camera of interest.
    /// </summary>
    [SerializeField]
    private Camera mainCamera;

    /// <summary>
    /// Percentage from left, where the circle is.
    /// </summary>
    [SerializeField]
    public float CircleCenterXPercentage = -0.3f;

    /// <summary>
    /// Radius of the circle, as a fraction of the screen height.
    /// </summary>
    [SerializeField]
    public float CircleRadiusPercentage = 0.5f;

    /// <summary>
    /// How far away the plane is in world units.
    /// </summary>
    [SerializeField]
    private float radius = 5000f;

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Places this object along the camera ray through the circle's center, so the circle's radius
    /// covers a fixed world distance (radius).
    /// </summary>
    public void Update()
    {
        // Runs in the editor only when RunInEditMode is set.
        if (!Application.isPlaying && !RunInEditMode)
        {
            return;
        }

        if (mainCamera == null)
        {
            return;
        }

        float circleCenterX, circleCenterY, circleRadius;
        this.FillCircleValues(out circleCenterX, out circleCenterY, out circleRadius);

        Ray centerRay = this.mainCamera.ScreenPointToRay(new Vector3(circleCenterX, circleCenterY, 1));
        Ray rayAtCircle = this.mainCamera.ScreenPointToRay(new Vector3(
            circleCenterX + circleRadius, circleCenterY, 1));

        // we take screen point at circleCenterX, and circleCenterX + circleRadius
        // we'll use it to map circle diameter onto a plane.
        float wedgeFromCenterRay = this.radius;
        Vector3 centerRayDirection = centerRay.direction.normalized;
        Vector3 rayAtCircleDirection = rayAtCircle.direction.normalized;
        // The sine of the angle between the ray through the center and the ray through the
        // circle's edge.
        float sinAngle = Vector3.Cross(centerRayDirection, rayAtCircleDirection).magnitude;

        // Zero when the circle radius is zero or the rays coincide; in that case the position is
        // left unchanged to avoid dividing by zero.
        if (sinAngle != 0f)
        {
            // Distance along the center ray at which the offset to the edge ray equals radius. For
            // example, with a radius of 5000 and a sine of 0.5, the distance is 10000.
            float wedgeAngle = wedgeFromCenterRay / sinAngle;
            Vector3 posn = this.mainCamera.transform.position + (centerRayDirection * wedgeAngle);
            this.transform.position = posn;
        }
    }

    #endregion

    #region Methods

    protected void FillCircleValues(out float circleCenterX, out float circleCenterY, out float circleRadius)
    {
        // circle value is in screen points.
        float scrWidth = Screen.width;
        float scrHeight = Screen.height;
        // Measured in pixels; a negative percentage puts the center left of the screen. For
        // example, -0.3 at a width of 1920 gives -576.
        circleCenterX = this.CircleCenterXPercentage * scrWidth;
        circleCenterY = 0.5f * scrHeight;
        circleRadius = this.CircleRadiusPercentage * scrHeight;
    }

    protected void OnDrawGizmosSelected()
    {
        if (showGizmo == false)
        {
            return;
        }
        float circleCenterX, circleCenterY, circleRadius;
        this.FillCircleValues(out circleCenterX, out circleCenterY, out circleRadius);

        Ray centerRay = this.mainCamera.ScreenPointToRay(new Vector3(circleCenterX, circleCenterY, 1));
        Ray rayAtCircle = this.mainCamera.ScreenPointToRay(new Vector3(circleCenterX + circleRadius, circleCenterY, 1));
        Vector3 centerRayDirection = centerRay.direction.normalized;
        Vector3 rayAtCircleDirection = rayAtCircle.direction.normalized;
        // find points
        Vector3 pntCenterRay = (this.mainCamera.transform.position + (centerRayDirection * 100));
        Vector3 pntAtCirclepos = (this.mainCamera.transform.position + (rayAtCircleDirection * 100));
        Gizmos.DrawWireSphere(pntCenterRay, 1f);
        Gizmos.DrawWireSphere(pntAtCirclepos, 1f);
    }

    #endregion
}
