using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrafficSpawn : MonoBehaviour {
    public GameObject[] Vehicles;
    public int MaxVehicles = 5;
    public float MaxLifeTime = 120.0f;
    public Transform SpawnPoint;
    public float MinSpawnInterval = 10.0f;
    public float MaxSpawnInterval = 20.0f;

    private float _nextSpawnTime;
    private Dictionary<GameObject, float> _vehicleLifeTime;

    public void RemoveVehicle( GameObject go ) {
        if ( _vehicleLifeTime.ContainsKey( go ) ) {
            _vehicleLifeTime.Remove( go );
        }
    }

    void Start() {
        _nextSpawnTime = Time.realtimeSinceStartup + UnityEngine.Random.Range( MinSpawnInterval, MaxSpawnInterval );
        _vehicleLifeTime = new Dictionary<GameObject, float>();
    }

    void Update() {
        if ( Time.realtimeSinceStartup > _nextSpawnTime && _vehicleLifeTime.Count < MaxVehicles ) {
            _nextSpawnTime = Time.realtimeSinceStartup + UnityEngine.Random.Range( MinSpawnInterval, MaxSpawnInterval );

            GameObject vehicle = Instantiate( Vehicles[ UnityEngine.Random.Range( 0,Vehicles.Length ) ], SpawnPoint.position, SpawnPoint.rotation ) as GameObject;
            _vehicleLifeTime.Add( vehicle, Time.realtimeSinceStartup + MaxLifeTime );
            TrafficLogic tl = vehicle.GetComponent<TrafficLogic>();
            if ( tl != null ) {
                tl.SetSpawn( this );
            } else {
                _vehicleLifeTime.Remove( vehicle );
                DestroyObject( vehicle );
            }
        }

        foreach ( GameObject go in _vehicleLifeTime.Keys ) {
            if ( _vehicleLifeTime[ go ] < Time.realtimeSinceStartup ) {
                _vehicleLifeTime.Remove( go );
                DestroyObject( go );
                break;
            }
        }
    }
}
