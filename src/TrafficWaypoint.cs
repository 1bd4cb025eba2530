/*
 * A node in the traffic lane graph. Destinations are the following nodes, Opposite is the lane
 * running the other way, and SpeedLimit is read by the spawner, which skips nodes with a negative
 * limit. The node keeps lazily created sets of the vehicles and characters registered on it. It
 * offers a random choice of the next node and a breadth-first path search over Destinations.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TrafficWaypoint : MonoBehaviour {
	
	public float SpeedLimit = 50;
	public TrafficWaypoint[] Destinations;
	public TrafficWaypoint[] AdditionalPriorities;
	public TrafficWaypoint Opposite;
	
	public TurnDirection Turn;
	
	/// <summary>
	/// Created on first access, so no setup is needed in Start.
	/// </summary>
	List<TrafficLogic> _priorityVehicles;	
	public List<TrafficLogic> Vehicles {
		get {
			if (_priorityVehicles == null) {
				_priorityVehicles = new List<TrafficLogic>();	
			}
			
			return _priorityVehicles;
		}
	}
	
	List<SimpleTraffic> _simpleVehicles;
	public List<SimpleTraffic> SimpleVehicles {
		get {
			if (_simpleVehicles == null) {
				_simpleVehicles = new List<SimpleTraffic>();
			}
			
			return _simpleVehicles;
		}
	}
	
	HashSet<NPCAgent> _characters;	
	public HashSet<NPCAgent> Characters {
		get {
			if (_characters == null) {
				_characters = new HashSet<NPCAgent>();	
			}
			
			return _characters;
		}
	}

	
	bool _stop;
	public bool Stop {
		set { _stop = value; }
		get { return _stop; }
	}
	
	Transform _transf;
	public Transform Transf {
		get {
			if (_transf == null) {
				_transf = transform;	
			}
			return _transf;
		}
	}
	
	/// <summary>
	/// A search node that links back to its parent so the path can be rebuilt.
	/// </summary>
	public class PathFinderData {
		public TrafficWaypoint.PathFinderData parent;
		public TrafficWaypoint Waypoint;
		public PathFinderData(TrafficWaypoint.PathFinderData p, TrafficWaypoint w) {
			this.parent = p;
			this.Waypoint = w;
		}
	}
	
	/// <summary>
	/// A breadth-first search that uses the linked list as a queue, walking it with Next instead of
	/// removing entries. It returns the waypoints from start to end inclusive; for example, A→B→C
	/// gives [A,B,C]. It returns null if end is unreachable.
	/// </summary>
	static List<TrafficWaypoint> _FindPath(TrafficWaypoint end, HashSet<TrafficWaypoint> visited, LinkedList<TrafficWaypoint.PathFinderData> queue)
	{
		LinkedListNode<PathFinderData> node = queue.First;
		List<TrafficWaypoint> path = new List<TrafficWaypoint>();
		
		while(node != null) {
			PathFinderData n = node.Value;
			if (n.Waypoint == end) {
				PathFinderData t = n;
				while(t != null) {
					path.Add(t.Waypoint);
					t = t.parent;	
				}
				path.Reverse();
				return path;	
			}
			
			// A node is marked as visited only when it is expanded, so a waypoint can be queued
			// more than once before that. Every expanded waypoint needs a non-null Destinations
			// array.
			visited.Add(n.Waypoint);
			foreach(TrafficWaypoint w in n.Waypoint.Destinations) {
				if (!visited.Contains(w)) {
					queue.AddLast(new PathFinderData(n, w));	
				}
			}
			
			node = node.Next;	
		}
		
		return null;
	}
	
	public void AddCharacter(NPCAgent agent)
	{
		Characters.Add(agent);
	}
	
	public void AddPriorityVehicle(TrafficLogic vehicle)
	{
		Vehicles.Add(vehicle);
	}
	
	public void AddSimpleVehicle(SimpleTraffic vehicle)
	{
		SimpleVehicles.Add(vehicle);
	}
	
	public bool Connect()
	{
		return false;

	}
	
	public static List<TrafficWaypoint> FindPath(TrafficWaypoint start, TrafficWaypoint end)
	{
		HashSet<TrafficWaypoint> visited = new HashSet<TrafficWaypoint>();
		LinkedList<PathFinderData> queue = new LinkedList<PathFinderData>();
		
        visited.Clear();
		queue.Clear();
		
		// When start equals end, the result is null, the same as for an unreachable end.
		if (start == end) {
			return null;	
		}
		
		queue.AddLast(new PathFinderData(null, start));
		
		return _FindPath(end, visited, queue);
	}
	
	public TrafficWaypoint GetNextWaypoint()
	{
		if (Destinations == null) return null;
		if (Destinations.Length == 0) return null;
		
		// Picks uniformly, because the integer Range excludes its maximum.
		int dest = UnityEngine.Random.Range(0, Destinations.Length);
		return Destinations[dest];
	}
	
	public int GetPriorityVehicleCount()
	{
		return Vehicles.Count;
	}
	
	public int GetSimpleVehicleCount()
	{
		return SimpleVehicles.Count;
	}
	
	public void RemoveCharacter(NPCAgent agent)
	{
		Characters.Remove(agent);
	}
	
	public void RemovePriorityVehicle(TrafficLogic vehicle)
	{
		Vehicles.Remove(vehicle);
	}
	
	public void RemoveSimpleVehicle(SimpleTraffic vehicle)
	{
		SimpleVehicles.Remove(vehicle);
	}
	
	void Start () {
		
	}	
}
