/*
 * Scales a mesh non-uniformly, also in edit mode. Each vertex of originalMesh is multiplied
 * component-wise by scale and written into the MeshFilter's mesh. Topology and vertex attributes
 * are copied from the original once, when the target mesh has no triangles yet. Update reapplies
 * the scale only when it differs from the last applied value.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MeshScaler : MonoBehaviour
{
    [SerializeField]
    private MeshFilter meshFilter;
    [SerializeField]
    private Mesh originalMesh;
    [SerializeField]
    private Vector3 scale = Vector3.one;

    private bool meshAlreadyCopied;
    /// <summary>
    /// A snapshot taken on the first Scale call. Every later scale is applied to this snapshot, so
    /// scales do not compound: 2 then 3 yields 3x, not 6x.
    /// </summary>
    private Vector3[] originalVertices;
    private Vector3 previousScale;
    private Vector3[] vertices;
    
    public void Scale(Vector3 scale)
    {
        this.scale = scale;
        Scale();
    }

    private void Reset()
    {
        meshFilter = GetComponent<MeshFilter>();
        originalMesh = meshFilter.mesh;
    }

    private void Scale()
    {
        if (originalMesh == null)
        {
            return;
        }

        var originalLength = originalMesh.vertexCount;
        if (vertices == null)
        {
            vertices = new Vector3[originalLength];
        }

        if (originalVertices == null)
        {
            originalVertices = new Vector3[originalLength];
            for (var i = 0; i < originalLength; i++)
            {
                originalVertices[i] = originalMesh.vertices[i];
            }
        }

        for (var i = 0; i < originalVertices.Length; i++)
        {
            vertices[i] = originalVertices[i];
            // Component-wise product: vertex (1,2,0) with scale (2,1,3) becomes (2,2,0).
            vertices[i] = new Vector3(scale.x * vertices[i].x, scale.y * vertices[i].y, scale.z * vertices[i].z);
        }

        if (meshFilter.mesh == null)
        {
            meshFilter.mesh = new Mesh();
        }

        meshFilter.mesh.vertices = vertices;

        // Attributes are copied only once, and never if the filter's mesh already has triangles;
        // in that case its vertex layout must match the original's.
        if (meshAlreadyCopied || meshFilter.mesh.triangles.Length >= 1)
        {
            return;
        }
        meshFilter.mesh.triangles = originalMesh.triangles;
        meshFilter.mesh.colors = originalMesh.colors;
        meshFilter.mesh.colors32 = originalMesh.colors32;
        meshFilter.mesh.normals = originalMesh.normals;
        meshFilter.mesh.tangents = originalMesh.tangents;
        meshFilter.mesh.uv = originalMesh.uv;
        meshAlreadyCopied = true;

    }

    private void Start()
    {
        Scale(scale);
    }

    private void Update()
    {
        // previousScale starts at zero, so the first Update after Start applies the scale again
        // unless scale is zero.
        if (scale != previousScale)
        {
            Scale(scale);
            previousScale = scale;
        }
    }
}
