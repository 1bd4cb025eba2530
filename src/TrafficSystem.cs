/*
 * Keeps a fixed pool of traffic vehicles around the player's vehicle by recycling them. Start
 * deactivates every entry of Vehicles into the available pool and schedules OnSpawnTimer.
 * OnSpawnTimer reschedules itself every TickInterval seconds, walks the waypoint graph forward
 * from the player's waypoint to collect spawn points, and activates pooled vehicles at random
 * ones. FixedUpdate returns far-away or passed vehicles to the pool, and ReleaseCell and Clear
 * return groups of them. Suspend cancels the timer and pauses running vehicles, and Resume
 * restarts both.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UnityEngine;

public class TrafficSystem : MonoBehaviour {

	public GameObject[] Vehicles;
	
	public bool CheckSpawnRay;
	public LayerMask SpawnOcclusionMask;
	
	public Material[] BodyColors;
	
	/// <summary>
	/// Upper bound on running vehicles; each spawn tick fills only the gap up to this count.
	/// </summary>
	public int VehicleLimit = 5;
	public float TickInterval = 2;
	public float SpawnDistance = 50;
	public float RemoveDistance = 140;
	/// <summary>
	/// Threshold for the dot product of the player offset with a vehicle's forward axis; below it,
	/// the player lies more than 90 units behind the vehicle along its heading.
	/// </summary>
	public float RemoveOtherDirection = -90;
	
	/// <summary>
	/// Pooled, deactivated vehicles ready for reuse.
	/// </summary>
	protected BetterList<GameObject> _available = new BetterList<GameObject>();
	protected BetterList<GameObject> _running = new BetterList<GameObject>();
	/// <summary>
	/// Candidate spawn points, rebuilt from empty on each spawn tick.
	/// </summary>
	protected BetterList<Transform> _spawns = new BetterList<Transform>();
	/// <summary>
	/// Scratch copy so that vehicles can be removed without changing _running while it is being
	/// iterated.
	/// </summary>
	protected BetterList<GameObject> _tempList = new BetterList<GameObject>();
	
	/// <summary>
	/// Lazily caches the local vehicle's transform; while none exists it stays null and the lookup
	/// is retried on every read.
	/// </summary>
	protected Transform PlayerVehicle {
		get {
			if (_vehicle == null) {
				CarGameManager cm = GameManager.Instance() as CarGameManager;
				if (cm.LocalVehicle != null) {
					_vehicle = cm.LocalVehicle.transform;
				}
			}
			
			return _vehicle;
		}
	}
	
	protected Transform _vehicle;
	protected vp_Timer _spawnTimer;
	/// <summary>
	/// Vehicles still spawnable this tick; set by OnSpawnTimer and read by FindSpawns to stop
	/// collecting points.
	/// </summary>
	protected int _freeVehicles;
	protected float _nextRemove;
	
	/// <summary>
	/// Manhattan distance on the XZ plane, ignoring height; for example, (0,5,0) to (3,0,4) gives
	/// 7.
	/// </summary>
	private float CalcSimpleDistance(Vector3 p1, Vector3 p2)
	{
		return Mathf.Abs(p1.x - p2.x) + Mathf.Abs(p1.z - p2.z);	
	}
	
	public void Clear()
	{
		_tempList.Clear();
		foreach (GameObject go in _running) {
			_tempList.Add(go);
		}
		for (int i = 0; i < _tempList.size; i++) {
			RemoveRunning(_tempList[i]);
		}
	}
	
	/// <summary>
	/// Finds spawn points based on player distance
	/// </summary>
	private BetterList<Transform> FindSpawns(TrafficWaypoint wp, Transform player, float distance)
	{
		// Walks forward along Destinations from wp, adding up XZ distance, and appends accepted
		// points and their opposite lanes to the shared _spawns list.
		TrafficWaypoint curr = wp;
		
		if (curr.tag == "NoTraffic") {
			return _spawns;
		}
		
		if (curr.SpeedLimit < 0) return _spawns;
		
		while(true) {
			// Stops once there are at least two candidates per free vehicle; for example, with 3
			// free vehicles, 6 points end the walk.
			if (_spawns.size / 2 >= _freeVehicles) {
				break;
			}

			if (distance > SpawnDistance)
			{
				// Without the ray check, the first waypoint past SpawnDistance is taken as is.
				if (CheckSpawnRay == false) {
					if (IsSafeSpawn(curr.Transf)) _spawns.Add(curr.Transf);
					if (curr.Opposite != null) {
						if (IsSafeSpawn(curr.Opposite.Transf)) _spawns.Add(curr.Opposite.Transf);
					}
					return _spawns;
				}
					
				// Past twice SpawnDistance, points are added only as a fallback when nothing was
				// found; the walk ends either way.
				if (distance > SpawnDistance * 2) {
					if (_spawns.size == 0) {
						if (IsSafeSpawn(curr.Transf)) _spawns.Add(curr.Transf);
						if (curr.Opposite != null) {
							if (IsSafeSpawn(curr.Opposite.Transf)) _spawns.Add(curr.Opposite.Transf);
						}
					}
					
					return _spawns;
				}
				else if (!IsPlayerVisible(player, curr.Transf)) {
					if (IsSafeSpawn(curr.Transf)) _spawns.Add(curr.Transf);
					if (curr.Opposite != null) {
						if (IsSafeSpawn(curr.Opposite.Transf) && !IsPlayerVisible(player, curr.Opposite.Transf)) _spawns.Add(curr.Opposite.Transf);
					}
					return _spawns;
				}
			}
				
			if (curr.Destinations == null) break;
			if (curr.Destinations.Length == 0) break;
			if (curr.Destinations[0] == null) break;
			
			// At a fork, each branch recurses with its own running distance, and all branches
			// append to the same _spawns list.
			if (curr.Destinations.Length > 1)
			{
				foreach(TrafficWaypoint w in curr.Destinations) {
					FindSpawns(w, player, distance + CalcSimpleDistance(w.Transf.position, curr.Transf.position));	
				}
				return _spawns;
			}
				
			TrafficWaypoint d = curr.Destinations[0];
			distance += CalcSimpleDistance(d.Transf.position, curr.Transf.position);
			curr = d;
			
			// With the ray check, a hidden waypoint more than 16 units along is accepted even
			// before SpawnDistance.
			if (distance > 16 && CheckSpawnRay) {
				if (!IsPlayerVisible(player, curr.Transf)) {
					if (IsSafeSpawn(curr.Transf)) _spawns.Add(curr.Transf);
					if (curr.Opposite != null) {
						if (IsSafeSpawn(curr.Opposite.Transf) && !IsPlayerVisible(player, curr.Opposite.Transf)) _spawns.Add(curr.Opposite.Transf);
					}
					break;
				}
			}

		} 
		
		return _spawns;
	}
	
	void FixedUpdate() {
		if (_nextRemove <= Time.time)
		{
			// Checks run at most twice a second. The break statements remove at most one vehicle
			// per check and also stop the foreach after RemoveRunning changes _running.
			_nextRemove = Time.time + 0.5f;
			foreach (GameObject go in _running) {
				Vector3 diff = PlayerVehicle.position - go.transform.position;
				// Compares squared lengths to avoid a square root; a RemoveDistance of 140 gives a
				// limit of 19600.
				if (diff.sqrMagnitude > RemoveDistance * RemoveDistance) {
					RemoveRunning(go);
					break;
				}
				
				if (Vector3.Dot(diff, go.transform.forward) < RemoveOtherDirection) {
					RemoveRunning(go);
					break;
				}
			}
		}	
	}
	
	static TrafficSystem _instance;
	
	public static TrafficSystem Instance()
	{
		return _instance;
	}
	
	/// <summary>
	/// Checks if player sees spawn point
	/// </summary>
	private bool IsPlayerVisible(Transform player, Transform spwn)
	{
		// Casts from the spawn point toward the player, stopping 1 unit short. A hit on the
		// occlusion mask means the view is blocked. Blue lines mark hidden points and red lines
		// mark visible ones.
		Vector3 dir = player.position - spwn.position;
		if (Physics.Raycast(spwn.position, dir, dir.magnitude - 1, SpawnOcclusionMask.value)) {
			Debug.DrawLine(spwn.position, player.position, Color.blue, 1);	
			return false;
		}
		
		Debug.DrawLine(spwn.position, player.position, Color.red, 1);	
		return true;
	}
	
	bool IsSafeSpawn(Transform tf)
	{
		// A point is rejected if it is tagged NoTraffic, lies within 8 units of a running vehicle,
		// or lies within 10 units of the player.
		if (tf.tag == "NoTraffic") {
			return false;
		}
		
		foreach (GameObject go in _running) {
			Vector3 diff = go.transform.position - tf.position;
			if (diff.sqrMagnitude < 8 * 8) {
				return false;
			}
		}
		
		Vector3 pdiff = PlayerVehicle.position - tf.position;
		return pdiff.sqrMagnitude > 10 * 10;
	}
	
	void OnDestroy() {
		if(_spawnTimer != null) {
			_spawnTimer.Cancel();
			_spawnTimer = null;
		}
		_instance = null;
	}
	
	private void OnSpawnTimer()
	{
		_spawns.Clear();
		// The next tick is scheduled first, so the cycle continues even when nothing spawns.
		_spawnTimer = vp_Timer.In(TickInterval, OnSpawnTimer, 1);
		_freeVehicles = VehicleLimit - _running.size;
		
		if (_freeVehicles > 0 && PlayerVehicle != null) {
			TrafficWaypoint wp = (GameManager.Instance() as CarGameManager).GetPlayerVehicleWaypoint();
			if (wp != null) {
				FindSpawns(wp, PlayerVehicle, 0);
			}
		}
		
		if (_spawns.size > 0) {		
			// A rejected point still uses up an iteration, so fewer vehicles may spawn this tick.
			for(int i = _running.size; i < VehicleLimit; i ++)
			{
				if (_available.size == 0) break;
				if (_spawns.size == 0) break;
				
				int idx = Random.Range(0, _spawns.size);
				Transform tf = _spawns[idx];
				// Safety is checked again because vehicles placed earlier in this loop may now
				// block the point.
				if (!IsSafeSpawn(tf)) {
					_spawns.RemoveAt(idx);
					continue;	
				}
				// The point's index is saved because idx is reused for the vehicle pick.
				int spawnIdx = idx;
				
				idx = Random.Range(0, _available.size);
				GameObject go = _available[idx];
				SimpleTraffic st = go.GetComponent<SimpleTraffic>();
				_available.RemoveAt(idx);
				
				st.transform.position = tf.position;
				st.transform.rotation = tf.rotation;				
				// The used point is removed so that no two vehicles share it.
				_spawns.RemoveAt(spawnIdx); 
								
				st.Resume();
				// Keeps half the previous speed, pointed along the new heading.
				st.rigidbody.velocity = st.transform.forward * st.rigidbody.velocity.magnitude / 2;
				
				// A random body color replaces the material in the vehicle's color slot.
				if (BodyColors.Length > 0) {
					Material[] materials = st.Body.materials;
					materials[st.BodyColorSlot] = BodyColors[Random.Range(0, BodyColors.Length)];
					st.Body.materials = materials;
				}
								
				go.SetActive(true);
				_running.Add(go);
			}
		}
		
	}
	
	/// <summary>
	/// Collects the running vehicles whose SimpleTraffic depends on transf, then returns them to
	/// the pool.
	/// </summary>
	public void ReleaseCell(Transform transf) {
		_tempList.Clear();
		foreach (GameObject go in _running) {
			SimpleTraffic traffic = go.GetComponent<SimpleTraffic>();
			if (traffic.IsDepending(transf)) _tempList.Add(go);
		}
		
		for (int i = 0; i < _tempList.size; i++) {
			RemoveRunning(_tempList[i]);
		}
	}
	
	public void RemoveRunning(GameObject go)
	{
		// A null argument is ignored; Reset and deactivation make the vehicle reusable from the
		// pool.
		if (go != null) {
			_running.Remove(go);
			_available.Add(go);
			go.GetComponent<SimpleTraffic>().Reset();
			go.SetActive(false);
		}
	}
	
	public void Resume()
	{
		_spawnTimer = vp_Timer.In(TickInterval, OnSpawnTimer, 1);
		foreach (GameObject go in _running) {
			go.GetComponent<SimpleTraffic>().Resume();
		}
	}
	
	// Use this for initialization
	void Start () {
		_instance = this;
		foreach(GameObject go in Vehicles) {
			go.SetActive(false);
			_available.Add(go);
		}
		
		// The first spawn tick comes after 2 seconds, whatever TickInterval is set to.
		_spawnTimer = vp_Timer.In(2, OnSpawnTimer, 1);
	}
	
	public void Suspend()
	{
		if (_spawnTimer != null) {
			_spawnTimer.Cancel();
			_spawnTimer = null;
		}
		
		foreach (GameObject go in _running) {
			go.GetComponent<SimpleTraffic>().Suspend();
		}
	}
}
