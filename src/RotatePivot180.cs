/*
 * On Awake, turns the mesh 180 degrees about its vertical axis by rotating every vertex around the
 * pivot, then recalculates the normals.
 */
using UnityEngine;


public class RotatePivot180 : MonoBehaviour
{
    Quaternion Rotation;

    void Awake()
    {
        Rotation = Quaternion.AngleAxis(180, Vector3.up);
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = Rotation * vertices[i];
            mesh.vertices = vertices;
            mesh.RecalculateNormals();
        }
    }

}
