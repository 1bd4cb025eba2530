/*
 * At start, merges the meshes of enabled child renderers into one mesh per shared material. Each
 * child filter that has an enabled renderer and a mesh is grouped under each of its materials,
 * with its transform converted into this object's local space. Its renderer is then disabled. With
 * a single material, the result goes on this object's own filter and renderer; otherwise each
 * material gets a new child named "Combined mesh".
 */
using UnityEngine;
using System.Collections;

/// Attach this script as a parent to some game objects. The script
/// will then combine the meshes of all children that share the same material.
[AddComponentMenu("Mesh/Combine Children")] 
public class CombineChildren : MonoBehaviour
{
    /// This option has a far longer preprocessing time at startup but leads to better runtime performance.
    public bool generateTriangleStrips = true;

    void Start ()
    {
        // Copy meshes from children into the origin list
        Component[]   filters = GetComponentsInChildren(typeof(MeshFilter));	
        // Combined with each child's local-to-world matrix, this places the child's vertices in
        // this object's local space.
        Matrix4x4     myTransform = transform.worldToLocalMatrix;
        Hashtable     materialToMesh = new Hashtable();

        int numOfFilters = filters.Length;
        for (int i=0;i<numOfFilters;i++) {
            MeshFilter    filter = (MeshFilter)filters[i];
            // GetComponentsInChildren also returns this object's own MeshFilter, so its mesh is
            // merged as well.
            Renderer      curRenderer = filters[i].renderer;
            MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance ();
            instance.mesh = filter.sharedMesh;
            if (curRenderer != null && curRenderer.enabled && instance.mesh != null) {
                instance.transform = myTransform * filter.transform.localToWorldMatrix;

                Material[]  materials = curRenderer.sharedMaterials;
                int materialsLength = materials.Length;
                for (int m = 0; m < materialsLength; m++) {
                    // Clamps to the last submesh. For example, three materials on a mesh with two
                    // submeshes map material 2 to submesh 1.
                    instance.subMeshIndex = System.Math.Min(m, instance.mesh.subMeshCount - 1);
                    // Groups instances by material reference. The first use of a material creates
                    // its list.
                    ArrayList objects = (ArrayList)materialToMesh[materials[m]];
                    if (objects != null)
                    {
                        objects.Add(instance);
                    }
                    else
                    {
                        objects = new ArrayList ();
                        objects.Add(instance);
                        materialToMesh.Add(materials[m], objects);
                    }
                }

                // Hides the source renderer so the geometry is not drawn again next to the
                // combined mesh.
                curRenderer.enabled = false; 
            }		    
        }
		
        foreach (DictionaryEntry de in materialToMesh) {
            ArrayList  arrayList = (ArrayList)de.Value;
            MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[])arrayList.ToArray(typeof(MeshCombineUtility.MeshInstance));
				
            // If flattened the whole thing
            if (materialToMesh.Count==1) {
                // Adds a filter and renderer if they are missing, so this object itself draws the
                // combined mesh.
                if (GetComponent(typeof(MeshFilter))==null)
                    gameObject.AddComponent(typeof(MeshFilter));						
                if (GetComponent("MeshRenderer")==null)
                    gameObject.AddComponent("MeshRenderer");

                MeshFilter    filter = (MeshFilter)GetComponent(typeof(MeshFilter));		
                filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
                renderer.material = (Material)de.Key;
                renderer.enabled = true;
            } else {
                GameObject go = new GameObject ("Combined mesh");
                go.transform.parent = transform;
                // An identity local transform matches the space the instances were converted into.
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localPosition = Vector3.zero;
                go.AddComponent(typeof(MeshFilter));
                go.AddComponent("MeshRenderer");
                go.renderer.material = (Material)de.Key;
                MeshFilter   filter = (MeshFilter)go.GetComponent(typeof(MeshFilter));				
                filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
            }
        }
    }	
}
