/*
 * Keeps a mesh plane turned to match the camera and centred on its view axis at distance cameraZ,
 * scaled so the mesh fills the screen at that distance. Start runs as a coroutine: when no camera
 * is assigned it polls the CameraPreRenderHookHandler service for rendererContextIndex once per
 * frame, takes its WorldCamera, then caches the mesh bounds and sets loaded. Update places the
 * plane each frame, in edit mode too, where it reads the bounds itself.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;

using System.Collections;

using UnityEngine;
using Application = UnityEngine.Application;

#endregion

/// <summary>
/// Component that scales a plane such that it alway fits onto the camera's viewing window at a certain distance
/// </summary>
/// <remarks>
/// usage among others, background planes in the menus
/// </remarks>
[ExecuteInEditMode]
public class MainMenuBackgroundPlane : Cyrotor.Unity.Framework.Behaviour
{
    #region Fields

    [SerializeField]
    private float cameraZ;

    [SerializeField, HideInInspector]
    private int rendererContextIndex = 2;

    [SerializeField]
    private Camera mainCamera;

    private Bounds meshBox;

    private bool loaded;

    #endregion

    #region Public Methods and Operators

    public void Update()
    {
        // In edit mode the bounds are reread on each update; in play mode nothing happens until
        // Start has cached them and set loaded.
        if (!Application.isPlaying)
        {
            MeshFilter meshFilter = this.transform.GetComponent<MeshFilter>();
            this.meshBox = meshFilter.sharedMesh.bounds;
        }
        else if (!this.loaded)
        {
            return;
        }

        if (this.mainCamera == null)
        {
            return;
        }

        // find out where camera is, on a distance of cameraZ from the camera
        // even if the plane has different orientation from the camera
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        // Rays through the screen centre, the middle of the left edge and the middle of the bottom
        // edge; Unity ray directions are unit length, so the dot products below are cosines of
        // each angle to the centre ray.
        Ray centerRay = this.mainCamera.ScreenPointToRay(new Vector3(screenWidth * 0.5f, screenHeight * 0.5f, 1));
        Ray rightRay = this.mainCamera.ScreenPointToRay(new Vector3(0f, screenHeight * 0.5f, 1));
        Ray topRay = this.mainCamera.ScreenPointToRay(new Vector3(screenWidth * 0.5f, 0f, 1));

        float cosAngleVertical = Vector3.Dot(centerRay.direction, rightRay.direction);
        float cosAngleHorizontal = Vector3.Dot(centerRay.direction, topRay.direction);

        //.z is the scalar scaling between
        //the camera-to-center ray, and camera-to-new-position ray
        Vector3 posn = this.mainCamera.transform.position + (centerRay.direction * this.cameraZ);
        // Dividing by the cosine stretches an edge ray until it reaches the plane cameraZ in front
        // of the camera and perpendicular to the centre ray. Example: cameraZ 10 and a 45 degree
        // angle give cosine 0.707, a point 14.14 along the ray, and 10 units from posn.
        Vector3 posnRight = this.mainCamera.transform.position + ((rightRay.direction * this.cameraZ) / cosAngleVertical);
        Vector3 posnTop = this.mainCamera.transform.position + ((topRay.direction * this.cameraZ) / cosAngleHorizontal);

        // Matching the camera rotation lines the plane's local x and y up with the screen axes,
        // which the scaling below relies on.
        this.transform.rotation = this.mainCamera.transform.rotation;
        this.transform.position = posn;

        // Extents are half sizes, like the offsets from posn, so an offset of 10 over extents.x 5
        // gives scale 2.
        float ratioH = (posnRight - posn).magnitude / this.meshBox.extents.x;
        float ratioV = (posnTop - posn).magnitude / this.meshBox.extents.y;
        this.transform.localScale = new Vector3(ratioH, ratioV, 1.0f);
    }

    protected override IEnumerator Start()
    {
        int warningCounter = 0;
        int warnLoopWarning = 100;
        if (this.mainCamera == null)
        {
            CameraPreRenderHookHandler service = null;
            warningCounter = 0;
            do
            {
                service = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.rendererContextIndex);
                if (service == null)
                {
                    warningCounter++;
                    if (warningCounter % warnLoopWarning == 0)
                    {
                        // The threshold doubles after each warning, so warnings come at 100, 200,
                        // 400, 800 polls and so on.
                        warnLoopWarning *= 2;
                        Diagnostics.LogWarning(
                            "Still waiting service {0} for {1} iterations.",
                            typeof(CameraPreRenderHookHandler).ToString(),
                            warningCounter);
                    }
                    yield return null;
                }
            } while (service == null);
            this.mainCamera = service.WorldCamera;
        }

        MeshFilter meshFilter = this.transform.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            this.meshBox = meshFilter.sharedMesh.bounds;
            this.loaded = true;
        }
        else
        {
            // Without a MeshFilter, loaded stays false and Update never places the plane in play
            // mode.
            Diagnostics.LogError("In {0} component {1} should be present.", this.name, typeof(MeshFilter).ToString());
            yield break;
        }
    }

    #endregion
}
