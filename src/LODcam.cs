using UnityEngine;

public class LODcam : MonoBehaviour {
    //layer cull distances, in world units.
    public float[] lodDistances = new float[32]; 
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        
        Camera.main.layerCullDistances = this.lodDistances;
    }
}
