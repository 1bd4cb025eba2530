/*
 * Spawns and holds the local player's vehicle on top of GameManager, exposed through LocalVehicle.
 * SpawnLocalVehicle takes a transform from GetSpawnPoint and drops it onto the ground found by a
 * raycast. It then instantiates the prefab that GameData returns for the vehicle ID and moves the
 * spawn point back. The base hooks return null or do nothing, so a subclass must supply a spawn
 * point before a vehicle can appear.
 */
using UnityEngine;
using System;

public class CarGameManager : GameManager
{
    public Light            DirectionalLight;
    public Camera           MainCamera;

    protected GameObject    _localVehicle;

    public int LocalTestVehicle = -1;

    public override void EnableCharacter(bool enable, bool input)
    {
    }
	
    public GameObject LocalVehicle { get { return _localVehicle;}}

    public virtual TrafficWaypoint GetPlayerVehicleWaypoint()
    {
        return null;
    }
    protected virtual Transform GetSpawnPoint()
    {
        return null;
    }

    private bool PossibleCollision(Vector3 pos)
    {
        return false;   
    }
	
    protected virtual void SpawnLocalVehicle(int vehicleID, GameObject spPoint)
    {
        try {
            // Spawns only once. While _localVehicle is set, later calls do nothing.
            if (_localVehicle == null) {
                RaycastHit  hit;
                // A null spawn point makes sp.position throw, and the catch below swallows it,
                // leaving no vehicle.
                Transform   sp = GetSpawnPoint();
                Vector3     pos = sp.position;
				
                // Casts up to 10 units straight down against layer 12 only. On a hit, the spawn
                // point moves to the ground point and then 0.8 units up.
                if (Physics.Raycast(pos, Vector3.down, out hit, 10.0f, 1 << 12)) {
                    sp.position = hit.point;
                    sp.Translate(0.8f * Vector3.up);
                }
				
                _localVehicle = (GameObject)Instantiate(GameData.GetVehicle(vehicleID).Prefab, sp.position, sp.rotation);
                _localVehicle.SetActive(true);
				
                // Puts the spawn point back where it was, because the raycast step moved it.
                sp.position = pos;
				
                foreach (Renderer r in _localVehicle.GetComponentsInChildren<Renderer>()) {
                    r.useLightProbes = true;
                }
				
                // If the prefab carries ExtractChildObjects, its MainObject becomes the vehicle.
                // Its listed objects are unparented to stand alone, and the wrapper object is
                // destroyed.
                ExtractChildObjects ec = _localVehicle.GetComponent<ExtractChildObjects>();
                if (ec != null) {
                    _localVehicle = ec.MainObject;
					
                    foreach (GameObject o in ec.Objects) {
                        o.transform.parent = null;
                    }
                    DestroyImmediate(ec.gameObject);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    protected override void Awake()
    {
        base.Awake();
        return;
    }

    // Use this for initialization
    protected override void Start ()
    {
        base.Start();
        return;
    }
	
    // Update is called once per frame
    protected override void Update ()
    {
        base.Update();
    }
}
