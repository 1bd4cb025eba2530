/*
 * Spawns random vehicle prefabs at one point, at random real-time intervals, up to a maximum alive
 * at once, and destroys each after a fixed lifetime. Vehicles are tracked with their end times.
 * Destroyed vehicles unregister themselves through RemoveVehicle.
 */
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
    private Dictionary<GameObject, float> _vehicleEndTime;

    public void RemoveVehicle( GameObject go ) {
        // The guard covers vehicles that Update removed before destroying them, since their
        // destruction calls back here.
        if ( _vehicleEndTime.ContainsKey( go ) ) {
            _vehicleEndTime.Remove( go );
        }
    }

    void Start() {
        _nextSpawnTime = Time.realtimeSinceStartup + UnityEngine.Random.Range( MinSpawnInterval, MaxSpawnInterval );
        _vehicleEndTime = new Dictionary<GameObject, float>();
    }

    void Update() {
        // The spawn is skipped while the limit is reached, and it fires on the first frame after
        // both conditions hold.
        if ( Time.realtimeSinceStartup > _nextSpawnTime && _vehicleEndTime.Count < MaxVehicles ) {
            _nextSpawnTime = Time.realtimeSinceStartup + UnityEngine.Random.Range( MinSpawnInterval, MaxSpawnInterval );

            GameObject vehicle = Instantiate( Vehicles[ UnityEngine.Random.Range( 0,Vehicles.Length ) ], SpawnPoint.position, SpawnPoint.rotation ) as GameObject;
            _vehicleEndTime.Add( vehicle, Time.realtimeSinceStartup + MaxLifeTime );
            TrafficLogic tl = vehicle.GetComponent<TrafficLogic>();
            if ( tl != null ) {
                tl.SetSpawn( this );
            } else {
                // Prefabs without TrafficLogic are discarded at once, and the next attempt waits a
                // full new interval.
                _vehicleEndTime.Remove( vehicle );
                DestroyObject( vehicle );
            }
        }

        foreach ( GameObject go in _vehicleEndTime.Keys ) {
            if ( _vehicleEndTime[ go ] < Time.realtimeSinceStartup ) {
                _vehicleEndTime.Remove( go );
                DestroyObject( go );
                // At most one expired vehicle is removed per frame. Stopping here avoids
                // enumerating a dictionary that has just been changed.
                break;
            }
        }
    }
}
