/*
 * Streams a grid of road cells keyed "x_y", reusing pooled cell, asset, NPC and NPC-target
 * objects, and plans routes across that grid. Start reads the map JSON into _cells and places the
 * spawn. GetCell then shows a cell by taking one from the pool or instantiating it, and
 * ReleaseCell puts it back. BuildRoute makes a random walk that collects destinations.
 * SetRouteTarget and UpdatePlayerCell run a best-first search toward _routeTarget, and
 * FindDestinationRoute searches outward by step count. All of these searches share _pathPool,
 * _pathVisited, _routeTarget, _roadData and _exitAvailableHelper, and each one clears what it
 * needs before it starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class IWManager : MonoBehaviour {

   /// <summary>
   /// Hidden in the inspector but still serialized. When the loaded map file lists sub-levels,
   /// Start replaces this array with them.
   /// </summary>
   [HideInInspector]
   [SerializeField]
   public IWSubLevel[] SubLevels;

	/// <summary>
	/// Awake copies this into _random. CalcRandomSeed XORs it with a hash of the cell coordinates,
	/// so the same seed always gives each coordinate the same per-cell value.
	/// </summary>
	public int RandomSeed;

	/// <summary>
	/// Each entry needs an IWCell component. InitializeCellCache indexes them by PrefabId, and a
	/// repeated PrefabId is logged and skipped.
	/// </summary>
	public GameObject[] CellPrefabs;
	/// <summary>
	/// Each entry needs an IWAsset component. Awake groups these by Type and indexes them by
	/// PrefabId. Dictionary.Add throws on a repeated key, so asset PrefabIds must be unique.
	/// </summary>
	public GameObject[] Assets;
	public GameObject[] DirectionPrefabs;

	/// <summary>
	/// GetNPCTarget instantiates this whenever the target pool is empty.
	/// </summary>
	public GameObject NPCWaypoint;
	/// <summary>
	/// GetNPC picks one of these at random each time it has to create a new NPC.
	/// </summary>
	public GameObject[] NPCPrefabs;

	/// <summary>
	/// A cell key in the form "x_y". It is split at the first underscore, so "-3_4" gives x = -3
	/// and y = 4.
	/// </summary>
	public string SpawnCell;
	/// <summary>
	/// Start uses only the file name after the last backslash, without its extension, as a
	/// Resources path. For this default that is "map".
	/// </summary>
	public string SavePath = "Assets\\IW\\Maps\\map.iw";
	public bool LoadMap;
	/// <summary>
	/// GetNPC lowers this by one for each NPC it instantiates. It is therefore the number of new
	/// NPCs still allowed, not the number alive.
	/// </summary>
	public int NPCCap = 5;
	
	/// <summary>
	/// The cell coordinates that SetWorldOrigin treats as the world origin. They are passed to
	/// every cell that is initialized or reset.
	/// </summary>
	private int _worldX;
	private int _worldY;
	
	/// <summary>
	/// Maps a cell PrefabId to its prefab. Expand and GetNextRouteCell read exits and waypoints
	/// from these prefabs, so they work for cells that are not on screen.
	/// </summary>
	private Dictionary<int, GameObject> _prefabs = new Dictionary<int, GameObject>();
	/// <summary>
	/// Maps a cell key to its data. The data's cell field is non-null only while that cell is
	/// visible. Sub-level keys come from IWSubLevel.GetKey.
	/// </summary>
	private Dictionary<string, IWCellData> _cells = new Dictionary<string, IWCellData>();
	/// <summary>
	/// Inactive cells ready for reuse, grouped by prefab id. GetCell pops from the end of each list
	/// and ReleaseCell appends.
	/// </summary>
	private Dictionary< int, List<IWCell> > _cellCache = new Dictionary< int, List<IWCell> >();
	
	/// <summary>
	/// Asset prefabs grouped by type. GetRandomCellAsset picks one with seed modulo the list
	/// length.
	/// </summary>
	private Dictionary< IWAssetType, List<GameObject> > _assetPrefabs = new Dictionary< IWAssetType, List<GameObject> >();
	/// <summary>
	/// Inactive asset instances grouped by asset PrefabId. A list is created the first time an id
	/// is requested.
	/// </summary>
	private Dictionary< int, List<IWAsset> > _assetCache = new Dictionary< int, List<IWAsset> >();
	/// <summary>
	/// Maps an asset PrefabId to its prefab. Filled in Awake.
	/// </summary>
	private Dictionary< int, GameObject > _asset2Prefab = new Dictionary< int, GameObject >();
	
	/// <summary>
	/// Entry-lane count on a side, then that side, then the prefab ids whose cell has an exit on
	/// that side. GetEntryCell picks from these lists when a new cell key appears.
	/// </summary>
	private Dictionary< int, Dictionary<IWDirection,List<int>> > _line2entry = new Dictionary< int, Dictionary<IWDirection,List<int>> >();
		
	/// <summary>
	/// Inactive NPC targets. Released targets have Used reset to false.
	/// </summary>
	private BetterList<IWNPCTarget> _npcTargetCache = new BetterList<IWNPCTarget>();
	/// <summary>
	/// Inactive NPCs. GetNPC takes from here before it instantiates anything.
	/// </summary>
	private BetterList<IWNPCMovement> _npcCache = new BetterList<IWNPCMovement>();
	/// <summary>
	/// Cells currently shown, in the order they were shown. Arrow updates, origin shifts and
	/// ResetMap all walk this list.
	/// </summary>
	private BetterList<IWCell> _visibleCells = new BetterList<IWCell>();
	
	/// <summary>
	/// Scratch map from NPC target id to target for one cell. It is cleared at the start of each
	/// SpawnCellNPCs call.
	/// </summary>
	private Dictionary<int, IWNPCTarget> _npctmap = new Dictionary<int, IWNPCTarget>();
	
	private static IWManager _instance;
	private uint _random;
	
	private Transform _spawnPoint;
	private TrafficWaypoint _spawnWaypoint;
	
	/// <summary>
	/// The ordered route targets. _routeIdx is the position of the current target, and it is passed
	/// to the callbacks together with _route.Count.
	/// </summary>
	private List<IWRouteData> _route;
	/// <summary>
	/// Maps RouteKey to route data during BuildRoute, so that GetRouteData hands back the same
	/// record and visitcount builds up across the walk. BuildRoute clears it at the end.
	/// </summary>
	private Dictionary<string, IWRouteData> _routeVisited = new Dictionary<string, IWRouteData>();
	/// <summary>
	/// When a candidate's cell key is in here, GetNextRouteCell picks that candidate and removes
	/// the key, bypassing the random choice.
	/// </summary>
	private Dictionary<string, bool> _prefs = new Dictionary<string, bool>();
	
	/// <summary>
	/// The open list shared by every search. It is sorted with the largest distance first, so the
	/// node to expand is always taken from the end.
	/// </summary>
	private BetterList<IWPathData> _pathPool = new BetterList<IWPathData>();
	/// <summary>
	/// Cell-plus-entry keys ("x_y_Entry") that a search has already queued, plus the bare key of
	/// the start cell.
	/// </summary>
	private Dictionary<string, bool> _pathVisited = new Dictionary<string, bool>();
	
	/// <summary>
	/// Set from the map's "version" field when it exists, otherwise it stays 0.
	/// </summary>
	private int _levelVersion = 0;

	// route target
	private IWRouteData _routeTarget;
	/// <summary>
	/// Index into _route of the current _routeTarget.
	/// </summary>
	private int _routeIdx = 0;
	
	// callbacks
	private SSTools.CallbackArg _onTargetReached;
	/// <summary>
	/// Called from UpdatePlayerCell with { cell, waypoint } before any route handling.
	/// </summary>
	private SSTools.CallbackArg _onCellChanged;
	/// <summary>
	/// Called with the current route data after the path or pathidx changes in UpdatePlayerCell.
	/// </summary>
	private SSTools.CallbackArg _onPathUpdated;
	/// <summary>
	/// Called with { destination, route data, route index, route count } when UpdateNextPathCell
	/// meets the target cell among visible cells.
	/// </summary>
	private SSTools.CallbackArg _onNextTarget;

	/// <summary>
	/// One node of a path search. prev links back toward the search root. exit is set only when a
	/// finished path is traced back through prev. distance holds Manhattan distance to _routeTarget
	/// in FindPathToTarget, and a step count in FindDestinationRoute.
	/// </summary>
	public class IWPathData
	{
		public int X;
		public int Y;
		public int distance;
		public string key;
		public IWCellData cd;
		public IWPathData prev;
		/// <summary>
		/// The side through which this cell is entered. The neighbour this node came from has exit
		/// set to the opposite side.
		/// </summary>
		public IWDirection entry;
		public IWDirection exit;
		
		
		/// <summary>
		/// The key uses the same "x_y" form as _cells, so the node can look up and compare cell
		/// data directly.
		/// </summary>
		public IWPathData( int x, int y, IWDirection ent, IWCellData c )
		{
			X = x;
			Y = y;
			this.entry = ent;
			key = x.ToString()+"_"+y.ToString();
			cd = c;
		}
		
		/// <summary>
		/// Equality checks coordinates only and ignores entry, so two nodes that enter the same
		/// cell from different sides count as equal.
		/// </summary>
		public override bool Equals (object obj)
		{
			IWPathData other = obj as IWPathData;
			if (other == null) 
			{
				return false;	
			}
			return (this == other) || (X == other.X && Y == other.Y);
		}
		
		/// <summary>
		/// Removes the first two characters of a direction name, so "IWNorth" becomes "North".
		/// Names of two characters or fewer give " ? ".
		/// </summary>
		private string formatDirection( string s )
		{
			if (s.Length>2)
			{
				return s.Substring(2);	
			}
			
			return " ? ";
		}
		
		public override string ToString ()
		{
			return string.Concat (key, "_", formatDirection(entry.ToString()), "->", formatDirection(exit.ToString()));
		}
		
	}
	
	/// <summary>
	/// One route destination: a cell, the side it must be entered from, and the destination type.
	/// path holds the cells leading to it, and pathidx is how far along that path the player has
	/// got.
	/// </summary>
	public class IWRouteData
	{
		public string key;
		public int x;
		public int y;
		/// <summary>
		/// The number of times the BuildRoute walk has chosen this cell-and-entry. GetNextRouteCell
		/// prefers the lowest count.
		/// </summary>
		public int visitcount;
		public IWDirection exit;
		public IWDirection entry;
		public IWDestinationType type;
		
		public IWCellData celldata;
		public BetterList<IWPathData> path;
		
		public int pathidx;
		
		public IWRouteData()
		{
		}
		
		public IWRouteData( int xx, int yy, IWDirection ent )
		{
			this.entry = ent;
			this.x = xx;
			this.y = yy;
			key = xx.ToString()+"_"+yy.ToString();
		}
		
		/// <summary>
		/// Gives "x_y_Entry", the same key GetRouteData builds, so both find the same _routeVisited
		/// entry.
		/// </summary>
		public string RouteKey
		{
			get
			{
				return key+"_"+entry.ToString();
			}
		}
		
		private string getpathstring()
		{
			string s = string.Empty;
			if (path != null)
			{
				foreach (IWPathData pd in path)
				{
					if (s.Length > 0)
					{
						s+= ", ";	
					}
					
					s += pd.ToString();
				}
			}
			
			return s;
		}
		
		public override string ToString ()
		{
			return "Target:"+getpathstring()+" ["+key+" IN ("+entry.ToString()+") -> OUT ("+exit.ToString()+")";
		}
	}
		
	/// <summary>
	/// The cell prefab tables must be built before anything can call GetCell. Assets are then
	/// indexed by type and by id.
	/// </summary>
	private void Awake() {
		_instance = this;

		InitializeCellCache();
		
		foreach (GameObject g in Assets) {
			IWAsset ia = g.GetComponent<IWAsset>();
			if (!_assetPrefabs.ContainsKey(ia.Type)) {
				_assetPrefabs.Add(ia.Type, new List<GameObject>());
			}
			
			_assetPrefabs[ia.Type].Add(g);
			
			_asset2Prefab.Add(ia.PrefabId, g);
		}
		
		_random = (uint)RandomSeed;
	}
	
	private void OnDestroy()
	{
		_instance = null;
	}
	
	/// <summary>
	/// Ready when there is no minimap or when the minimap reports ready.
	/// </summary>
	public bool IsReady()
	{
		return (IWMinimap.Instance == null || IWMinimap.Instance.IsReady());
	}
	
	/// <summary>
	/// Builds a route by a random walk that starts from the spawn waypoint. At each cell,
	/// GetNextRouteCell chooses among the least-visited reachable neighbours. A cell becomes a
	/// route target when one of its destinations has the given type, accepts the current entry
	/// side, and at least minDestDistance steps have passed since the last target. The loop ends
	/// only after destinationCount targets are found. InitializeSpawn must run first so
	/// _spawnWaypoint and SpawnCell are set.
	/// </summary>
	public void BuildRoute( int destinationCount, IWDestinationType type = IWDestinationType.IWDestination1, int minDestDistance = 0 )
	{
		_routeIdx = 0;
		_routeTarget = null;
		
		TrafficWaypoint wp = _spawnWaypoint;
		
		int idx = SpawnCell.IndexOf("_");
		int cellX = int.Parse( SpawnCell.Substring(0,idx) );
		int cellY = int.Parse( SpawnCell.Substring(idx+1) );
		
		int cnt = destinationCount;
		List<IWRouteData> rdd = new List<IWRouteData>();
		IWCellData cd = _cells[SpawnCell];
		
		IWRouteData rd = new IWRouteData();
		rd.celldata = cd;
		rd.x = cellX;
		rd.y = cellY;
		rd.key = SpawnCell;
		
		// Follows the spawn waypoint downstream to the exit lane it reaches in the spawn cell.
		// That lane's side decides which neighbour the walk starts in.
		IWRoadData road = FindCellExit( wp, cd.cell );
		
		// Exits map to neighbours as follows: East goes to x-1, West to x+1, North to y+1, South
		// to y-1, and the neighbour is entered from the opposite side. For example, spawn 5_5 with
		// an East exit gives 4_5 entered from West.
		if (road.direction == IWDirection.IWEast)
		{
			rd = new IWRouteData(cellX-1, cellY, IWDirection.IWWest);	
		} 
		else
		if (road.direction == IWDirection.IWNorth)
		{
			rd = new IWRouteData(cellX, cellY+1, IWDirection.IWSouth);

		} 
		else
		if (road.direction == IWDirection.IWSouth)
		{
			rd = new IWRouteData(cellX, cellY-1, IWDirection.IWNorth);

		}
		else
		if (road.direction == IWDirection.IWWest)
		{
			rd = new IWRouteData(cellX+1, cellY, IWDirection.IWEast);

		}
		
		
		// The path starts with the spawn cell and the first neighbour, and the spawn cell's exit
		// faces that neighbour.
		BetterList<IWPathData> path = new BetterList<IWPathData>();
		
		rd.visitcount = 1;
		rd.celldata = _cells[rd.key];
		
		IWPathData cellExit = new IWPathData( rd.x, rd.y, rd.entry, rd.celldata );
		
		IWPathData cellEntry = new IWPathData( cellX, cellY, GetCellEntryFromWaypoint( wp, cd.cell), cd );
		cellEntry.exit = GetOppositeDirection(cellExit.entry);
		
		path.Add( cellEntry );
		path.Add( cellExit );
		
		// minDist keeps the requested spacing so it can be restored after each target. The
		// decrement counts the step out of the spawn cell.
		int minDist = minDestDistance;
		if (minDestDistance > 0)
		{
			minDestDistance--;	
		}
		
		_routeVisited.Add( rd.RouteKey, rd );
		
		while (cnt > 0)
		{
			cd = rd.celldata;
			IWCell c = _prefabs[cd.prefabid].GetComponent<IWCell>();
				
			// A negative destassets entry means that destination slot has no asset. Slot i lines
			// up with the prefab's Destinations[i].
			if (cd.destinations && minDestDistance == 0)
			{
				for (int i = 0; i<cd.destassets.Count; i++)
				{
					if (cd.destassets[i] >= 0)
					{
						IWDestination d = c.Destinations[i];
						
						if ((d.AccessFrom & rd.entry) > 0 && d.Type == type)
						{
							rd.type = d.Type;
							cnt--;
							// The finished path goes to this target. The next path starts with
							// this same cell, so each leg begins where the previous one ended.
							rd.path = path;
							
							path = new BetterList<IWPathData>();
							path.Add( cellExit );
							
							rdd.Add( rd );
							minDestDistance = minDist;
							
							break;
						}
					}
				}
				
				if (cnt == 0)
				{
					break;
				}
			}
			
			// Before the walk moves on, the exit of the current path node is set toward the chosen
			// neighbour.
			IWRouteData rd2 = GetNextRouteCell( rd, c );
			
			cellExit.exit	= GetOppositeDirection( rd2.entry );
			
			cellExit = new IWPathData( rd2.x, rd2.y, rd2.entry, null );
			cellExit.cd = rd2.celldata;
			path.Add( cellExit );
			
			rd = rd2;
					
			if (minDestDistance > 0)
			{
				minDestDistance--;	
			}
		}
		
		// Visit counts last for one BuildRoute call only.
		_routeVisited.Clear();
		_route = rdd;
		
		string s = string.Empty;
		foreach (IWRouteData r in _route)
		{
			if (s.Length>0)
			{
				s += ",\n";	
			}
			
			s += r.ToString();
		}
		
		UnityEngine.Debug.Log( s );
	}

	/// <summary>
	/// Runs only once until ResetMap clears _spawnPoint. It moves the origin to the spawn cell,
	/// shows that cell, and picks an entry waypoint. That waypoint is random when entry is 0, and
	/// otherwise it is the first one on the entry side.
	/// </summary>
	public void InitializeSpawn( string cellkey, IWDirection entry = (IWDirection)0 )
	{
		if (_spawnPoint != null)
		{
			return;	
		}
		
		GameObject g = new GameObject("iwspawnpoint");
		g.hideFlags = HideFlags.HideInHierarchy;
		
		_spawnPoint = g.transform;
		
		SpawnCell = cellkey;
		IWCellData cd = _cells[cellkey];

		int idx = cellkey.IndexOf("_");
		
		int cellX = int.Parse( cellkey.Substring(0,idx) );
		int cellY = int.Parse( cellkey.Substring(idx+1) );
		
		SetWorldOrigin( cellX, cellY );
		
		IWCell spawnCell = GetCell( cellX, cellY, cd.altitude, -1, IWDirection.IWEast, null);
		spawnCell.GetAllTrafficEntries(_roadData, _roadDataCache);
		
		TrafficWaypoint wp = null;
		
		if ((int)entry == 0)
		{
			int i = UnityEngine.Random.Range( 0, _roadData.size );
			wp = _roadData[i].waypoint;
		}
		else
		{
			foreach (IWRoadData rd in _roadData)
			{
				if (rd.direction == entry)
				{
					wp = rd.waypoint;
					break;	
				}
			}
		}
		
		// If the waypoint after the chosen one is not an exit lane of the spawn cell, the spawn
		// moves forward one waypoint. If the next one is an exit, the spawn stays on the entry
		// waypoint.
		if (wp.Destinations.Length > 0)
		{
			spawnCell.GetAllTrafficExits(_roadData, _roadDataCache);
			
			TrafficWaypoint nextWaypoint = wp.Destinations[0];
			
			bool nextIsExit = false;
			
			foreach (IWRoadData rd in _roadData)
			{
				if (rd.waypoint == nextWaypoint)
				{
					nextIsExit = true;
					break;	
				}
			}
			
			if (!nextIsExit)
			{
				wp = nextWaypoint;	
			}
		}
		
		_spawnPoint.position = wp.Transf.position;
		_spawnPoint.rotation = wp.Transf.rotation;
		_spawnWaypoint = wp;
	}
	
	/// <summary>
	/// Looks at path nodes from pathIdx onward. A node matches when its cell is visible, or equals
	/// c when c is given. Only the node at pathIdx gets a direction arrow. Any matching node that
	/// is the target cell fires _onNextTarget.
	/// </summary>
	private void UpdateNextPathCell( int pathIdx, IWCell c )
	{
		if (_routeTarget != null && _routeTarget.path != null)
		{
			bool single = false;
			IWCell cell = null;
			
			for (int i = pathIdx; i < _routeTarget.path.size; i++)
			{
				IWPathData pd = _routeTarget.path[i];
				
				if (c == null)
				{
					foreach (IWCell c1 in _visibleCells)
					{
						if (pd.cd.cell == c1)
						{
							cell = c1;
							break;
						}
					}
				}
				else
				{
					cell = c;	
				}
						
				if (cell!=null && cell == pd.cd.cell)
				{
					// Assigns and tests together. Later matching nodes only get the target check
					// and no arrow.
					if (single = (i == pathIdx))
					{
						// A zero exit means the node is the end of a path, because tracing back
						// never sets the exit of the last node. No arrow is drawn there.
						if ((int)pd.exit>0)
						{
							cell.HideDirectionArrow();
							cell.ShowDirectionArrow( pd.entry, pd.exit );
						}
					}
					
					if (_onNextTarget != null && pd.key == _routeTarget.key && pd.key == cell.GetKey())
					{
						foreach (IWDestination d in cell.Destinations)
						{
							if ( (d.AccessFrom & _routeTarget.entry)>0 && d.Type == _routeTarget.type)
							{
								object[] args = new object[] { d, _routeTarget, _routeIdx, _route.Count };
								_onNextTarget( args );
								break;
							}	
						}
					}
					
					cell = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Plans a single-target route from the cell that owns source to cell tx_ty, which must be
	/// entered through targetentry. If source is already in that cell, the target is cleared. If
	/// the search finds nothing, the target is still set but its path is empty.
	/// </summary>
	public void SetRouteTarget( int tx, int ty, IWDirection targetentry, TrafficWaypoint source, IWDestinationType desttype = IWDestinationType.IWDestination1 )
	{
		IWCell sc = source.GetComponentInParent<IWCell>();
		
		if (sc.X == tx && sc.Y == ty)
		{
			_routeTarget = null;
			return;
		}
		
		IWRouteData target = new IWRouteData( tx, ty, targetentry);
		target.celldata = _cells[target.key];
		target.exit = (IWDirection)0;
		target.pathidx = 0;
		target.type = desttype;
		target.path = new BetterList<IWPathData>();
		_routeTarget = target;
			
		_pathPool.Clear();
		_pathVisited.Clear();
		// The start cell is stored under its bare key before PreparePathPool queues the
		// neighbours.
		_pathVisited.Add( sc.GetKey(), true );
		PreparePathPool(source, sc);
		
		// path finding algorithm like iterative a*

		List<IWPathData> path = FindPathToTarget();
		
		if (path != null)
		{
			// The start cell is put in front of the search result. Its entry comes from the source
			// waypoint, and its exit faces the first node of the path.
			IWPathData pd = new IWPathData( sc.X, sc.Y, GetCellEntryFromWaypoint( source, sc), _cells[sc.GetKey()] );
			pd.exit = GetOppositeDirection(path[0].entry);
			target.path.Add( pd );
			foreach (IWPathData p in path)
			{
				target.path.Add(p);	
			}	
		}
		
		_route = new  List<IWRouteData>();
		_route.Add(target);
	}
	
	/// <summary>
	/// Searches outward from srccell in order of step count and collects up to count destinations.
	/// Each one must match desttype, accept the side it is entered from, and pass customCheck when
	/// one is given. It returns early once count are found, otherwise it returns whatever it found
	/// when the pool runs out. Each result carries its full path from srccell.
	/// </summary>
	public IWRouteData[] FindDestinationRoute( IWCell srccell, TrafficWaypoint wp, IWDestinationType desttype, int count, SSTools.IsCallbackArg customCheck )
	{
		_pathPool.Clear();
		_pathVisited.Clear();
		_pathVisited.Add( srccell.GetKey(), true );
		
		IWDirection pointfrom = GetCellEntryFromWaypoint( wp, srccell );
		
		IWPathData pd = new IWPathData( srccell.X, srccell.Y, pointfrom, _cells[srccell.GetKey()] );
		
		pd.distance = 0;
		pd.prev = null;
		
		// Gives Expand and AddNewPathData a target to compare against. The Manhattan distance they
		// store is replaced below with a step count.
		_routeTarget = new IWRouteData( 1000000, 1000000, (IWDirection)0 );
		_pathPool.Add(pd);
		
		List<IWRouteData> found = new List<IWRouteData>();
		
		while (_pathPool.size > 0)
		{
			// Largest distance first, so the nearest unexpanded node sits at the end and is
			// popped.
			_pathPool.Sort(delegate(IWPathData left, IWPathData right) {
				return right.distance-left.distance;
			});
			
			pd = _pathPool[_pathPool.size-1];
			_pathPool.RemoveAt(_pathPool.size-1);
			
			IWCellData icd = pd.cd;
			
			bool exists = false;
			
			// A cell that already gave a result is neither checked again nor expanded, even if it
			// is entered from another side.
			foreach (IWRouteData r in found)
			{
				if (r.celldata == icd)
				{
					exists = true;
					break;
				}
			}
			
			if (!exists)
			{
				if (icd.destinations)
				{
		 			IWCell prefab = _prefabs[icd.prefabid].GetComponent<IWCell>();
					for (int i = 0; i < icd.destassets.Count; i++)
					{
						if (icd.destassets[i]<0)
						{
							continue;	
						}
						
						IWDestination d = prefab.Destinations[i];
						if ((d.AccessFrom & pd.entry)>0 && d.Type == desttype)
						{
							// customCheck receives the cell asset whose idx equals the
							// destination's asset index, or null when no asset matches.
							if (customCheck != null)
							{
								IWAssetData ida = null;
								
								foreach (IWAssetData id in icd.assets)
								{
									if (id.idx == icd.destassets[i])
									{
										ida = id;
										break;	
									}
								}
								if (!customCheck(ida))
								{
									continue;	
								}
							}
							
							IWRouteData rd = new IWRouteData( pd.X, pd.Y, pd.entry );
							rd.celldata = icd;
							rd.type = desttype;
							rd.visitcount = 0;
							
							List<IWPathData> ppd = new List<IWPathData>();
							
							// Walks back through prev. Each earlier node's exit is set to the
							// opposite of the later node's entry. The list is then reversed so it
							// runs from srccell to the destination.
							IWPathData itr = pd;
							IWPathData prev;
							
							while (itr!=null)
							{
								ppd.Add(itr);
								prev = itr;
								itr = itr.prev;
								if (itr != null)
								{
									itr.exit = GetOppositeDirection(prev.entry);
								}
							}
							
							ppd.Reverse();
							
							rd.path = new BetterList<IWPathData>();
							foreach (IWPathData p in ppd)
							{
								rd.path.Add(p);
							}
							
							found.Add( rd );
							
							if (found.Count == count)
							{
								_routeTarget = null;
								return found.ToArray();
							}
						}
					}
				}
				
				// Expand only appends, so the new children are the trailing nodes whose prev is
				// pd. Each gets pd.distance + 1. For example, a parent at distance 2 gives
				// children at 3.
				Expand(pd);
				
				for (int i = _pathPool.size-1; i>=0; --i)
				{
					IWPathData p = _pathPool[i];
					if (p.prev != pd)
					{
						break;
					}
					
					p.distance = pd.distance + 1;	
				}
			}
		}

		_routeTarget = null;
		return found.ToArray();
	}
	
	/// <summary>
	/// Points _routeTarget at c for a moment, so the distances of the queued neighbours are
	/// measured from c (each is 1), then restores it. The returned list is the shared _pathPool,
	/// which the next search clears.
	/// </summary>
	public BetterList<IWPathData> GetAdjacentCells( IWCell c, TrafficWaypoint w )
	{
		IWRouteData prevTarget = _routeTarget;
		IWDirection pointfrom = GetCellEntryFromWaypoint( w, c );
		
		_routeTarget = new IWRouteData( c.X, c.Y, pointfrom );
		_pathVisited.Clear();
		_pathPool.Clear();
		PreparePathPool( w, c );
		
		_routeTarget = prevTarget;
		return _pathPool;
	}
	
	public void ClearRoute()
	{
		if (_route != null) _route.Clear();
		_routeTarget = null;
		_routeIdx = 0;
	}
	
	/// <summary>
	/// Makes _route[idx] the current target. It returns false when the route is empty or idx is
	/// past its end.
	/// </summary>
	public bool SetRouteTarget( int idx )
	{
		if (_route.Count == 0)
		{
			return false;	
		}
		
		if (_route.Count <= idx)
		{
			return false;	
		}
		
		_routeIdx = idx;
		_routeTarget = _route[idx];	
			
		return true;
	}
	
	/// <summary>
	/// A version without a waypoint. It queues every neighbour through c's exits without checking
	/// lane connections, and gives the start node entry 0. Data for each neighbour must already be
	/// in _cells.
	/// </summary>
	public IWRouteData SetRouteTarget( int tx, int ty, IWDirection targetentry, IWDestinationType desttype, IWCell c )
	{
			if (c.X == tx && c.Y == ty)
			{
				_routeTarget = null;
				return null;
			}
			
			IWRouteData target = new IWRouteData(tx, ty, targetentry);
			target.celldata = _cells[target.key];
			target.exit = (IWDirection)0;
			target.pathidx = 0;
			target.type = desttype;
			target.path = new BetterList<IWPathData>();
			
			_routeTarget = target;
			
			_pathPool.Clear();
			_pathVisited.Clear();
			_pathVisited.Add( c.GetKey(), true );
	
			IWPathData parent = null;
				
			if (c.IsExit(IWDirection.IWEast))
			{
				parent = new IWPathData(  c.X-1, c.Y, IWDirection.IWWest, null);
				parent.prev = null;
				parent.cd = _cells[parent.key];
				// Manhattan distance to the target, so the search starts from the neighbour
				// nearest in grid terms.
				parent.distance = Math.Abs(_routeTarget.x - parent.X) + Math.Abs(_routeTarget.y - parent.Y);
				_pathPool.Add(parent);
				AddVisitedPath(parent);
			}
			
			if (c.IsExit(IWDirection.IWNorth))
			{
				parent = new IWPathData( c.X, c.Y+1, IWDirection.IWSouth, null);
				parent.prev = null;
				parent.cd = _cells[parent.key];
				parent.distance = Math.Abs(_routeTarget.x - parent.X) + Math.Abs(_routeTarget.y - parent.Y);
				_pathPool.Add(parent);
				AddVisitedPath(parent);	
			}
			
			if (c.IsExit(IWDirection.IWSouth))
			{
				parent = new IWPathData( c.X, c.Y-1, IWDirection.IWNorth, null);
				parent.prev = null;
				parent.cd = _cells[parent.key];
				parent.distance = Math.Abs(_routeTarget.x - parent.X) + Math.Abs(_routeTarget.y - parent.Y);
				_pathPool.Add(parent);
				AddVisitedPath(parent);	
			}
			
			if (c.IsExit(IWDirection.IWWest))
			{
				parent = new IWPathData( c.X+1, c.Y, IWDirection.IWEast, null);
				parent.prev = null;
				parent.cd = _cells[parent.key];
				parent.distance = Math.Abs(_routeTarget.x - parent.X) + Math.Abs(_routeTarget.y - parent.Y);
				_pathPool.Add(parent);
				AddVisitedPath(parent);	
			}
	
		// path finding algorithm like iterative a*
		
		List<IWPathData> path = FindPathToTarget();
		
		if (path != null)
		{
			IWPathData pd = new IWPathData( c.X, c.Y, (IWDirection)0, _cells[c.GetKey()] );
			pd.exit = GetOppositeDirection(path[0].entry);
			target.path.Add( pd );
			foreach (IWPathData p in path)
			{
				target.path.Add(p);	
			}	
		}
		
		_route = new  List<IWRouteData>();
		_route.Add(target);
		
		return target;
	}
	
	/// <summary>
	/// Installs a single target and makes it current at once.
	/// </summary>
	public void SetRoute( IWRouteData route )
	{
		_route = new  List<IWRouteData>();
		_route.Add(route);
		_routeIdx = 0;
		
		SetRouteTarget(0);
	}
	
	/// <summary>
	/// Replaces the route list but leaves _routeTarget unchanged. SetRouteTarget(int) chooses the
	/// current entry.
	/// </summary>
	public void SetRoute( List<IWRouteData> route )
	{
		_route = route;
		_routeIdx = 0;
	}
	
	/// <summary>
	/// True when some non-null waypoint in wps can reach some non-null exit by following
	/// Destinations without leaving parent's hierarchy. The visited set is cleared for each pair,
	/// so each check starts fresh.
	/// </summary>
	public bool IsExitAvailable( TrafficWaypoint[] wps, TrafficWaypoint[] exits, Transform parent )
	{
		foreach (TrafficWaypoint wp in wps)
		{
			if (wp != null)
			{
				foreach (TrafficWaypoint exit in exits)
				{
					if (exit != null)
					{
						_exitAvailableHelper.Clear();
						if (_IsExitAvailable( wp, exit, parent ) )
						{
							return true;
						}
					}
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Queues the neighbours of c that can be reached from the lanes of its entry side, as root
	/// nodes with a null prev. Leaving back through the entry side is never allowed.
	/// </summary>
	private void PreparePathPool( TrafficWaypoint wp, IWCell c )
	{
		IWDirection pointfrom = GetCellEntryFromWaypoint( wp, c );
		TrafficWaypoint[] wps = null;
		
		if (pointfrom == IWDirection.IWEast)
		{
			wps = c.TrafficEastEntries;
		} 
		else
		if (pointfrom == IWDirection.IWNorth)
		{
			wps = c.TrafficNorthEntries;
		} 
		else
		if (pointfrom == IWDirection.IWSouth)
		{
			wps = c.TrafficSouthEntries;
		} 
		else
		if (pointfrom == IWDirection.IWWest)
		{
			wps = c.TrafficWestEntries;
		}
		
		if (c.IsExit(IWDirection.IWNorth) && pointfrom != IWDirection.IWNorth && IsExitAvailable( wps, c.TrafficNorthExits, c.Transf ) )
		{
			AddNewPathData( null, c.X, c.Y+1, IWDirection.IWSouth );
		}
		
		if (c.IsExit(IWDirection.IWSouth) && pointfrom != IWDirection.IWSouth && IsExitAvailable( wps, c.TrafficSouthExits, c.Transf ) )
		{
			AddNewPathData( null, c.X, c.Y-1, IWDirection.IWNorth );
		}
		
		if (c.IsExit(IWDirection.IWWest) && pointfrom != IWDirection.IWWest && IsExitAvailable( wps, c.TrafficWestExits, c.Transf ) )
		{
			AddNewPathData( null, c.X+1, c.Y, IWDirection.IWEast );
		}
		
		if (c.IsExit(IWDirection.IWEast) && pointfrom != IWDirection.IWEast && IsExitAvailable( wps, c.TrafficEastExits, c.Transf ) )
		{
			AddNewPathData( null, c.X-1, c.Y, IWDirection.IWWest );
		}
	}
	
	/// <summary>
	/// Queues each neighbour that parent's cell can reach from its entry lanes, unless that
	/// cell-and-entry is already visited. The target cell is queued only when the entry side
	/// matches a bit of the target's entry. Lanes come from the prefab, not from an instance, so
	/// cells that are not on screen can still be expanded.
	/// </summary>
	private void Expand( IWPathData parent )
	{
		IWCell curCell = _prefabs[parent.cd.prefabid].GetComponent<IWCell>();		
		TrafficWaypoint[] wps = null;
		
		if (parent.entry == IWDirection.IWEast)
		{
			wps = curCell.TrafficEastEntries;
		} 
		else
		if (parent.entry == IWDirection.IWNorth)
		{
			wps = curCell.TrafficNorthEntries;
		} 
		else
		if (parent.entry == IWDirection.IWSouth)
		{
			wps = curCell.TrafficSouthEntries;
		} 
		else
		if (parent.entry == IWDirection.IWWest)
		{
			wps = curCell.TrafficWestEntries;
		}
		
		
		string cellkey;
			
			if (curCell.IsExit(IWDirection.IWNorth) && parent.entry != IWDirection.IWNorth && IsExitAvailable( wps, curCell.TrafficNorthExits, curCell.Transf )  )
			{
				cellkey = parent.X.ToString()+"_"+(parent.Y+1).ToString();
				if (!IsPathVisited( cellkey, IWDirection.IWSouth))
				{
					// This keeps the search from reaching the target from a side where its
					// destination cannot be used.
					if (cellkey == _routeTarget.key)
					{
						if ((_routeTarget.entry&IWDirection.IWSouth)>0)
						{
							AddNewPathData( parent, parent.X, parent.Y+1, IWDirection.IWSouth );
						}
					}
					else
					{
						AddNewPathData( parent, parent.X, parent.Y+1, IWDirection.IWSouth );
					}
				}
			}
			
			if (curCell.IsExit(IWDirection.IWSouth) && parent.entry != IWDirection.IWSouth && IsExitAvailable( wps, curCell.TrafficSouthExits, curCell.Transf ) )
			{
				cellkey = parent.X.ToString()+"_"+(parent.Y-1).ToString();
				if (!IsPathVisited( cellkey, IWDirection.IWNorth))
				{
					if (cellkey == _routeTarget.key)
					{
						if ((_routeTarget.entry&IWDirection.IWNorth)>0)
						{
							AddNewPathData( parent, parent.X, parent.Y-1, IWDirection.IWNorth );
						}
					}
					else
					{
						AddNewPathData( parent, parent.X, parent.Y-1, IWDirection.IWNorth );
					}
				}
			}
			
			if (curCell.IsExit(IWDirection.IWWest) && parent.entry != IWDirection.IWWest && IsExitAvailable( wps, curCell.TrafficWestExits, curCell.Transf ) )
			{
				cellkey = (parent.X+1).ToString()+"_"+parent.Y.ToString();
				
				if (!IsPathVisited( cellkey, IWDirection.IWEast))
				{
					if (cellkey == _routeTarget.key)
					{
						if ((_routeTarget.entry&IWDirection.IWEast)>0)
						{
							AddNewPathData( parent, parent.X+1, parent.Y, IWDirection.IWEast );
						}
					}
					else
					{
						AddNewPathData( parent, parent.X+1, parent.Y, IWDirection.IWEast );
					}
				}
			}
			
			if (curCell.IsExit(IWDirection.IWEast) && parent.entry != IWDirection.IWEast && IsExitAvailable( wps, curCell.TrafficEastExits, curCell.Transf ) )
			{
				cellkey = (parent.X-1).ToString()+"_"+parent.Y.ToString();

				if (!IsPathVisited( cellkey, IWDirection.IWWest))
				{
					if (cellkey == _routeTarget.key)
					{
						if ((_routeTarget.entry&IWDirection.IWWest)>0)
						{
							AddNewPathData( parent, parent.X-1, parent.Y, IWDirection.IWWest );
						}
					}
					else
					{
						AddNewPathData( parent, parent.X-1, parent.Y, IWDirection.IWWest );
					}
				}
			}
	}
	
	/// <summary>
	/// distance is the Manhattan distance to _routeTarget. For a target at 4_7 and a node at 2_5 it
	/// is 2 + 2 = 4. The neighbour's key must exist in _cells. The node is marked visited as soon
	/// as it is queued.
	/// </summary>
	private void AddNewPathData( IWPathData parent, int x, int y, IWDirection entry  )
		{
			IWPathData data =  new IWPathData(  x, y, entry, null);
			data.prev = parent;
			data.cd = _cells[data.key];
			
			data.distance = Math.Abs(_routeTarget.x - data.X) + Math.Abs(_routeTarget.y - data.Y);
			
			_pathPool.Add(data);
			AddVisitedPath(data);
		}
		
	
	/// <summary>
	/// The visited key is "x_y_Entry", the same form IsPathVisited checks.
	/// </summary>
	private void AddVisitedPath( IWPathData pd )
	{
		string visitkey = pd.key + "_" + pd.entry.ToString();
		_pathVisited.Add( visitkey, true );	
	}
	
	private bool IsPathVisited( string key, IWDirection entry )
	{
		string visitkey = key + "_" + entry.ToString();
		return _pathVisited.ContainsKey( visitkey );
	}
	
	/// <summary>
	/// A greedy best-first search. It always expands the queued node nearest the target, measured
	/// by Manhattan distance alone. When the target coordinates are popped, it traces back through
	/// prev, setting exits, and returns the path from the first node after the start to the target.
	/// It returns null when the pool runs out. Marking visited nodes keeps each cell-and-entry from
	/// being queued twice.
	/// </summary>
	private List<IWPathData> FindPathToTarget()
	{
		while (_pathPool.size > 0)
		{
			_pathPool.Sort(delegate(IWPathData left, IWPathData right) {
				return right.distance-left.distance;
			});
			
			IWPathData pd = _pathPool[_pathPool.size-1];
			_pathPool.RemoveAt(_pathPool.size-1);
		
			if (pd.X == _routeTarget.x && pd.Y == _routeTarget.y)
			{
				List<IWPathData> path = new List<IWPathData>();
				string spath = string.Empty;
				
				while (pd != null)
				{
					if (spath.Length>0)
					{
						spath+=", ";	
					}
					
					spath+=pd.key;
					
					path.Add(pd);
					IWPathData next = pd;
					pd = pd.prev;
					
					if (pd!=null)
					{
						pd.exit = GetOppositeDirection( next.entry );
					}
				}
				
				path.Reverse();
				return path;
			}
			else
			{
				Expand( pd );
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Lists the neighbours reachable from rd's entry lanes and picks one. A preferred key wins if
	/// present; otherwise the pick is random among the candidates tied for lowest visitcount. Sets
	/// rd.exit toward the pick and counts the visit. At least one candidate is needed, because
	/// candidates[0] is read without a check.
	/// </summary>
	private IWRouteData GetNextRouteCell(  IWRouteData rd, IWCell c )
	{
		BetterList<IWRouteData> candidates = new BetterList<IWRouteData>();
		
		TrafficWaypoint[] wps = null;
		
		if (rd.entry == IWDirection.IWEast)
		{
			wps = c.TrafficEastEntries;
		} 
		else
		if (rd.entry == IWDirection.IWNorth)
		{
			wps = c.TrafficNorthEntries;
		} 
		else
		if (rd.entry == IWDirection.IWSouth)
		{
			wps = c.TrafficSouthEntries;
		} 
		else
		if (rd.entry == IWDirection.IWWest)
		{
			wps = c.TrafficWestEntries;
		}
		
		if (c.IsExit(IWDirection.IWNorth) && rd.entry!=IWDirection.IWNorth && IsExitAvailable( wps, c.TrafficNorthExits, c.Transf ) )
		{
			candidates.Add(GetRouteData( rd.x, rd.y+1, IWDirection.IWSouth ));
		}
		
		if (c.IsExit(IWDirection.IWSouth) && rd.entry!=IWDirection.IWSouth && IsExitAvailable( wps, c.TrafficSouthExits, c.Transf ) )
		{
			candidates.Add(GetRouteData(rd.x, rd.y-1, IWDirection.IWNorth ));
		}
		
		if (c.IsExit(IWDirection.IWWest) && rd.entry!=IWDirection.IWWest && IsExitAvailable( wps, c.TrafficWestExits, c.Transf ) )
		{
			candidates.Add(GetRouteData(rd.x+1, rd.y, IWDirection.IWEast));
		}
		
		if (c.IsExit(IWDirection.IWEast) && rd.entry!=IWDirection.IWEast && IsExitAvailable( wps, c.TrafficEastExits, c.Transf ) )
		{
			candidates.Add(GetRouteData(rd.x-1, rd.y, IWDirection.IWWest));
		}
		
		candidates.Sort(delegate(IWRouteData x, IWRouteData y) {
			return x.visitcount-y.visitcount;
		});
		
		// n counts the candidates tied with the lowest visitcount. With counts [0, 0, 2], n is 2,
		// so the random pick is between the first two.
		int val = candidates[0].visitcount;
		int n = 1;
		
		for (int i = 1; i<candidates.size; i++)
		{
			if (candidates[i].visitcount>val)
			{
				break;
			}
			
			n = i+1;
		}
		
		IWRouteData result = null;
		
		if (_prefs.Count > 0)
		{
			foreach (IWRouteData r in candidates)
			{
				if (_prefs.ContainsKey(r.key))
				{
					result = r;
					_prefs.Remove(r.key);
					break;
				}
			}
		}
		
		if (result == null)
		{
			result = candidates[UnityEngine.Random.Range(0, n)];
		}
		
		// rd.exit is the side opposite the chosen neighbour's entry.
		if (result.entry == IWDirection.IWEast)
		{
			rd.exit	= IWDirection.IWWest;
		} 
		else
		if (result.entry == IWDirection.IWNorth)
		{
			rd.exit	= IWDirection.IWSouth;
		} 
		else
		if (result.entry == IWDirection.IWSouth)
		{
			rd.exit	= IWDirection.IWNorth;
		} 
		else
		if (result.entry == IWDirection.IWWest)
		{
			rd.exit	= IWDirection.IWEast;
		}
		
		result.visitcount++;
		if (!_routeVisited.ContainsKey(result.RouteKey))
		{
			_routeVisited.Add( result.RouteKey, result );	
		}
		
		result.celldata = _cells[result.key];
		return result;
	}
	
	/// <summary>
	/// Fills _prefabs and _line2entry. A prefab is listed under each side it has an exit on. Its
	/// key is the number of entry waypoints on that side, so a new cell can later be chosen to
	/// match the lane count of the side it is entered from.
	/// </summary>
	private void InitializeCellCache() {
		_line2entry.Clear();
		_prefabs.Clear();
		
		foreach (GameObject g in CellPrefabs) {
			IWCell c = g.GetComponent<IWCell>();
			if (_prefabs.ContainsKey(c.PrefabId)) {
				Debug.LogError("Duplicate PrefabId: "+c.name+" vs. "+_prefabs[c.PrefabId].name);
				continue;
			}
			
			_prefabs.Add(c.PrefabId, g);
			
			if (c.IsExit(IWDirection.IWNorth)) {
				int length = SSTools.GetArrayLength(c.TrafficNorthEntries);
				if (!_line2entry.ContainsKey(length)) {
					Dictionary<IWDirection,List<int>> byEntry = new Dictionary<IWDirection,List<int>>();
					byEntry.Add(IWDirection.IWNorth, new List<int>());
					byEntry.Add(IWDirection.IWSouth, new List<int>());
					byEntry.Add(IWDirection.IWWest, new List<int>());
					byEntry.Add(IWDirection.IWEast, new List<int>());
					
					_line2entry.Add( length, byEntry );
				}
				
				_line2entry[length][IWDirection.IWNorth].Add( c.PrefabId );
			}			
			
			if (c.IsExit(IWDirection.IWSouth)) {
				int length = SSTools.GetArrayLength(c.TrafficSouthEntries);
				if (!_line2entry.ContainsKey(length)) {
					Dictionary<IWDirection,List<int>> byEntry = new Dictionary<IWDirection,List<int>>();
					byEntry.Add(IWDirection.IWNorth, new List<int>());
					byEntry.Add(IWDirection.IWSouth, new List<int>());
					byEntry.Add(IWDirection.IWWest, new List<int>());
					byEntry.Add(IWDirection.IWEast, new List<int>());
					
					_line2entry.Add( length, byEntry );
				}
				
				_line2entry[length][IWDirection.IWSouth].Add( c.PrefabId );
			}
			
			if (c.IsExit(IWDirection.IWWest)) {
				int length = SSTools.GetArrayLength(c.TrafficWestEntries);
				if (!_line2entry.ContainsKey(length)) {
					Dictionary<IWDirection,List<int>> byEntry = new Dictionary<IWDirection,List<int>>();
					byEntry.Add(IWDirection.IWNorth, new List<int>());
					byEntry.Add(IWDirection.IWSouth, new List<int>());
					byEntry.Add(IWDirection.IWWest, new List<int>());
					byEntry.Add(IWDirection.IWEast, new List<int>());
					
					_line2entry.Add( length, byEntry );
				}
				
				_line2entry[length][IWDirection.IWWest].Add( c.PrefabId );
			}			
			
			if (c.IsExit(IWDirection.IWEast)) {
				int length = SSTools.GetArrayLength(c.TrafficEastEntries);
				if (!_line2entry.ContainsKey(length)) {
					Dictionary<IWDirection,List<int>> byEntry = new Dictionary<IWDirection,List<int>>();
					byEntry.Add(IWDirection.IWNorth, new List<int>());
					byEntry.Add(IWDirection.IWSouth, new List<int>());
					byEntry.Add(IWDirection.IWWest, new List<int>());
					byEntry.Add(IWDirection.IWEast, new List<int>());
					
					_line2entry.Add( length, byEntry );
				}
				
				_line2entry[length][IWDirection.IWEast].Add( c.PrefabId );
			}			
		}
	}
	
	/// <summary>
	/// Searches depth-first from wp through Destinations. It returns the first waypoint found in
	/// _roadData, which the caller fills with exit lanes, or null.
	/// </summary>
	private IWRoadData _FindCellExit( TrafficWaypoint wp)
	{
		foreach (IWRoadData rd in _roadData)
		{
			if (rd.waypoint == wp)
			{
				return rd;	
			}
		}
		
		foreach (TrafficWaypoint ewp in wp.Destinations)
		{
			IWRoadData found = _FindCellExit(ewp);
			if (found != null)
			{
				return found;	
			}
		}
		
		return null;
	}
	
	private IWRoadData FindCellExit( TrafficWaypoint wp, IWCell cell )
	{
		cell.GetAllTrafficExits(_roadData, _roadDataCache);
		return _FindCellExit(wp);
	}
	
	
	
	/// <summary>
	/// Follows the waypoint chain from w and returns true on reaching wp. A waypoint already in
	/// _exitAvailableHelper, one outside parent, or one with no destinations ends that branch with
	/// false. Where a waypoint has more than one destination, each is tried recursively.
	/// </summary>
	private bool _FindCellWaypoint( TrafficWaypoint w, TrafficWaypoint wp, Transform parent)
	{
		while (w!=null)
		{
			if (w == wp)
			{
				return true;
			}
			
			if (_exitAvailableHelper.ContainsKey(w))
			{
				return false;	
			}
			
			_exitAvailableHelper.Add(w, true);
			
			if (!SSTools.IsParentTransform( w.Transf, parent))
			{
				return false;	
			}
			
			
			if (w.Destinations == null)
			{
				return false;	
			}
			
			if (w.Destinations.Length>1)
			{
				foreach (TrafficWaypoint o in w.Destinations)
				{
					if (_FindCellWaypoint(o, wp, parent))
					{
						return true;	
					}
				}
				
				return false;
			} 
			else
			if (w.Destinations.Length>0)
			{
				w = w.Destinations[0];
			}
			else
			{
				return false;	
			}	
		}
		
		return false;
	}
	
	/// <summary>
	/// Searches depth-first from wp for exit, skipping waypoints already seen. A null destination,
	/// or one outside parent, ends the scan with false without trying the siblings after it.
	/// </summary>
	private bool _IsExitAvailable( TrafficWaypoint wp, TrafficWaypoint exit, Transform parent  )
	{	
		if (exit == wp)
		{
			return true;	
		}
		
		if (!_exitAvailableHelper.ContainsKey(wp))
		{
			_exitAvailableHelper.Add(wp, true);
		
			if (wp.Destinations != null)
			{
				foreach (TrafficWaypoint o in wp.Destinations)
				{
					if (exit == o)
					{
						return true;	
					}
					
					if (o == null)
					{
						return false;	
					}
					
					if (!SSTools.IsParentTransform(o.Transf, parent))
					{
						return false;	
					}
					
					if (_IsExitAvailable(o, exit, parent))
					{
						return true;	
					}
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// The visited set shared by _IsExitAvailable and _FindCellWaypoint. Each caller clears it
	/// before a new check.
	/// </summary>
	private Dictionary<TrafficWaypoint, bool> _exitAvailableHelper = new Dictionary<TrafficWaypoint, bool>(32);
	
	/// <summary>
	/// Spawns every asset recorded for the cell. Then it links each destination slot to the asset
	/// whose index the data gives. Slots beyond the prefab's Destinations count are ignored.
	/// </summary>
	public void SpawnCellAssets( IWCell cell, IWCellData iwcd)
	{
		foreach (IWAssetData ad in iwcd.assets)
		{
			SpawnAsset(cell, ad);
		}
		
		if (iwcd.destinations && iwcd.destassets!=null)
		{
			for (int i = 0; i<iwcd.destassets.Count; i++)
			{
				if (cell.Destinations.Length > i)
				{
					int assetidx = iwcd.destassets[i];
				    if (assetidx>= 0)
					{
					   IWAsset asset = cell.GetAsset(assetidx);
					   cell.Destinations[i].Asset = asset;
					}	
				}
			}
		}
	}
	
	/// <summary>
	/// Merges parsed cells into _cells. A key that already exists keeps its IWCellData object,
	/// which gets the new raw data and sub-level. A sub-level loaded later therefore overrides
	/// main-map cells with the same key.
	/// </summary>
	private void LoadCells( System.Collections.IDictionary cells, IWSubLevel sublvl )
	{
		foreach (string key in cells.Keys)
		{
			IDictionary cd = cells[key] as IDictionary;
			string k = sublvl!=null?sublvl.GetKey(key):key;
			
			IWCellData cellData = null;
			
			if (_cells.ContainsKey(k))
			{
				cellData = _cells[k];	
			} else {
				cellData = new IWCellData(0, null);
				_cells.Add( k, cellData );
			}
			
			cellData.sublevel = sublvl;
			cellData.Data = cd;
		}
	}
	
	/// <summary>
	/// Lane lists filled by the cell's GetAllTrafficEntries and GetAllTrafficExits. Their contents
	/// change with each of those calls.
	/// </summary>
	private BetterList<IWRoadData> _roadData = new BetterList<IWRoadData>();
	private BetterList<IWRoadData> _roadDataCache = new BetterList<IWRoadData>();
	
	/// <summary>
	/// Runs only when LoadMap is set. It loads the main map and each sub-level listed in it. It
	/// then copies linked assets into each cell, fills destination names, and places the spawn when
	/// there is no minimap.
	/// </summary>
	private void Start( )
	{
		if (LoadMap)
		{
			string file = SavePath.Substring( SavePath.LastIndexOf("\\")+1 );
			TextAsset a = Resources.Load(file.Substring(0, file.LastIndexOf("."))) as TextAsset;
			
			IDictionary<string, object> data = MiniJSONSS.Json.Deserialize( a.text ) as IDictionary<string, object>;
			
			LoadCells( data["Cells"] as IDictionary, null );
			
			if(data.ContainsKey("version"))
			{
				_levelVersion = SSTools.GetDictInt( "version", data as IDictionary );
			}
			
			if (data.ContainsKey("SubLevels"))
			{
				IList sublvls = data["SubLevels"] as IList;
				
				List<IWSubLevel> subLevels = new List<IWSubLevel>();
				
				foreach (var o in sublvls)
				{
					IDictionary d = o as IDictionary;
					
					IWSubLevel s = new IWSubLevel(d);
					subLevels.Add(s);
					
					// A sub-level's Name is turned into a Resources path by dropping its
					// extension.
					a = Resources.Load(s.Name.Substring(0, s.Name.LastIndexOf("."))) as TextAsset;
					data = MiniJSONSS.Json.Deserialize( a.text ) as IDictionary<string, object>;
					s.LoadCells = true;
					s.LoadAssets = true;
					LoadCells(data["Cells"] as IDictionary, s);
				}
				
				SubLevels = subLevels.ToArray();
			}	
			
			BetterList<IWAssetData> cellAssets = new BetterList<IWAssetData>();
			
			foreach (string k in _cells.Keys)
			{
				IWCellData cd = _cells[k];
				
				cellAssets.Clear();
				foreach (IWAssetData id in cd.assets)
				{
					cellAssets.Add(id);
				}
	 			
				// Adds copies of the linked cell's assets whose idx is not already in this cell.
				// It uses the linked list as it stands at that point in the loop.
				if (!string.IsNullOrEmpty(cd.assetlink))
				{
					IWCellData link = _cells[cd.assetlink];
					
					
					foreach (IWAssetData id in link.assets)
					{
						bool exists = false;
						
						foreach (IWAssetData tid in cellAssets)
						{
							if (id.idx == tid.idx)
							{
								exists = true;
								break;	
							}
						}
						
						if (!exists)
						{
							IWAssetData nid = new IWAssetData(id);
							cd.assets.Add(nid);
						}
					}
				}
			}
			
			FillDestinationNames();
			
			// With a minimap present, the spawn is not placed here.
			if (IWMinimap.Instance == null && !string.IsNullOrEmpty(SpawnCell))
			{
				InitializeSpawn( SpawnCell, (IWDirection)0 );
			}
		}
	}
		
	
	
	/// <summary>
	/// Fills SheetPathManager.DestinationNames with the second element of each asset's
	/// "CargoCenter" list. Four asset prefab ids each write into their own run of slots, starting
	/// at offsets 0, 21, 38 and 47. Each write moves that run forward by one, in whatever order
	/// _cells enumerates.
	/// </summary>
	public void FillDestinationNames()
	{
		int adsIdx = 0;
		int ads1Idx = 21;
		int ads2Idx = 38;
		int ads3Idx = 47;
		
			List<string> temp = new List<string>();
			temp = SheetPathManager._instance.DestinationNameList;
		string[] arr = SheetPathManager.DestinationNames;
		
		foreach (var o in _cells)
		{
			IWCellData data = o.Value;
			
			foreach (IWAssetData ida in data.assets)
			{
				var dict = ida.custom as IDictionary;
				if (dict != null && dict.Contains( "CargoCenter" ))
				{
					var l  = dict["CargoCenter"] as IList;
					
					if (l.Count>1)
					{
						if (ida.prefabid == 204)
						{
							arr[adsIdx] = l[1] as string;
							adsIdx++;
						}
						else
						if (ida.prefabid == 214)
						{
							arr[ads1Idx] = l[1] as string;
							ads1Idx++;
						}
						else
						if (ida.prefabid == 206)
						{
							arr[ads2Idx] = l[1] as string;
							ads2Idx++;
						}
						else
						if (ida.prefabid == 215)
						{
							arr[ads3Idx] = l[1] as string;
							ads3Idx++;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the live dictionary, so changes made by callers affect this manager.
	/// </summary>
	public Dictionary<int, GameObject> Prefabs
	{
		get
		{
			return _prefabs;
		}
	}
	
	public int LevelVersion
	{
		get
		{
			return _levelVersion;
		}
	}
	
	public Dictionary<int, GameObject> Asset2Prefab
	{
		get
		{
			return _asset2Prefab;
		}
	}
	
	public Dictionary<string, IWCellData> Cells
	{
		get
		{
			return _cells;
		}
	}
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static IWManager Instance
	{
		get 
		{
			return _instance;	
		}
	}
	
	public Transform SpawnPoint
	{
		get
		{
			return _spawnPoint;
		}
	}
	
	public IWRouteData RouteTarget
	{
		get
		{
			return _routeTarget;	
		}
	}
	
	public SSTools.CallbackArg OnTargetReached
	{
		get
		{
			return _onTargetReached;	
		}
		
		set
		{
			_onTargetReached = value;	
		}
	}
	
	public SSTools.CallbackArg OnCellChanged
	{
		get
		{
			return _onCellChanged;	
		}
		
		set
		{
			_onCellChanged = value;	
		}
	}
	
	public SSTools.CallbackArg OnPathUpdated
	{
		get
		{
			return _onPathUpdated;	
		}
		
		set
		{
			_onPathUpdated = value;	
		}
	}
	
	public SSTools.CallbackArg OnNextTarget
	{
		get
		{
			return _onNextTarget;	
		}
		
		set
		{
			_onNextTarget = value;	
		}
	}
			
	/// <summary>
	/// Called with the cell and waypoint the player is now on. First it checks whether the target
	/// cell was entered from an allowed side. If the player is elsewhere, it finds the matching
	/// node on the stored path, or plans a new path from here, and refreshes the arrows.
	/// </summary>
	public void UpdatePlayerCell( IWCell c, TrafficWaypoint wp )
	{
		if (c == null || wp == null)
		{
			return;	
		}
		
		if (_onCellChanged != null)
		{
			object[] args = new object[] { c, wp };
			_onCellChanged(args);
		}
		
		if (_route == null || _route.Count == 0 || _routeTarget == null)
		{
			return;	
		}
		
		_pathVisited.Clear();
		_pathPool.Clear();
		IWDirection ent;
		
		// Reached means the same coordinates, the waypoint is an entry lane, and its side shares a
		// bit with the target's entry.
		if (_routeTarget.x == c.X && _routeTarget.y == c.Y && GetCellEntry(c, wp, out ent) && (ent & _routeTarget.entry)>0)
		{
			if (_onPathUpdated != null)
			{
				_routeTarget.pathidx = _routeTarget.path.size-1;
				_onPathUpdated(_routeTarget);
			}
			
			// With no handler, the target is dropped. With a handler, _routeTarget stays set and
			// the handler gets the matching destination.
			if (_onTargetReached == null)
			{
				_routeTarget = null;
			} 
			else
			{
				foreach (IWDestination d in c.Destinations)
				{
					if ( (d.AccessFrom & _routeTarget.entry)>0 && d.Type == _routeTarget.type)
					{
						object[] args = new object[] { d, _routeTarget, _routeIdx, _route.Count };
						_onTargetReached( args );
						break;
					}	
				}
			}
		}
		
		if (_routeTarget != null && c.GetKey() != _routeTarget.key)
		{
			UnityEngine.Debug.Log("Path From: "+c.GetKey()+", To: "+_routeTarget.key);
			IWPathData ipd;
			foreach (IWCell t in _visibleCells)
			{
				t.HideDirectionArrow();
			}
			
			IWDirection pointfrom = GetCellEntryFromWaypoint( wp, c );
			
			int i=0;
			
			for (; i<_routeTarget.path.size; i++)
			{
				ipd = _routeTarget.path[i];
				// A node matches only when both the cell and the entry side agree. Entering a path
				// cell from another side counts as off the path.
				if (ipd.key == c.GetKey() && pointfrom == ipd.entry)
				{
					break;	
				}
			}
			
			// Off the path, so the search is run again from the current cell and pathidx goes back
			// to 0.
			if (i == _routeTarget.path.size)
			{
				PreparePathPool(wp, c);

				_routeTarget.pathidx = 0;
				_routeTarget.path.Clear();
				_pathVisited.Add( c.GetKey(), true );
				
				// path finding algorithm like iterative a*
				
				List<IWPathData> path = FindPathToTarget();
				
				if (path != null)
				{
					IWPathData pd = new IWPathData( c.X, c.Y, pointfrom, _cells[c.GetKey()] );
		
					pd.exit = GetOppositeDirection(path[0].entry);
					_routeTarget.path.Add( pd );
					foreach (IWPathData p in path)
					{
						_routeTarget.path.Add(p);	
					}	
					
					ipd = _routeTarget.path[0];		
				}
				
				i = 0;
			}
			
			if (i>=0 && _routeTarget.path.size>0)
			{
				_routeTarget.pathidx = i;

				ipd = _routeTarget.path[i];		
			
				// Draws the current cell's arrow from the side actually entered to the node's
				// exit. Then it moves to the later path cells.
				c.ShowDirectionArrow( pointfrom, ipd.exit); 
				UpdateNextPathCell( i+1, null );
			}
			
			if (_onPathUpdated != null)
			{
				_onPathUpdated(_routeTarget);
			}
		}
	}
	
	/// <summary>
	/// Moves the origin to cell x, y and returns the shift. A change in y sets the x component and
	/// a change in x sets z, at 108 units per cell. Going from 0,0 to 2,1 gives (-108, 0, -216). It
	/// returns zero when nothing changes.
	/// </summary>
	public Vector3 SetWorldOrigin( int x, int y )
	{
		if (_worldX == x && _worldY == y)
		{
			return Vector3.zero;	
		}
		
		Vector3 s = new Vector3((_worldY - y) * 108f, 0f, (_worldX - x) * 108f);

		_worldX = x;
		_worldY = y;
		
		foreach (IWCell vc in _visibleCells)
		{
			vc.ResetOrigin(_worldX, _worldY);	
		}
		
		return s;
	}
	
	/// <summary>
	/// Takes an inactive asset with this prefab id from the pool, or instantiates one when the pool
	/// is empty. It returns null for an unknown id.
	/// </summary>
	public IWAsset GetCellAsset( int prefabId )
	{
		if (!_assetCache.ContainsKey(prefabId))
		{
			_assetCache.Add( prefabId, new List<IWAsset>() );
		}	
		
		List<IWAsset> cache = _assetCache[prefabId];
		
		if (cache.Count == 0)
		{
			if (!_asset2Prefab.ContainsKey( prefabId ))
			{
				return null;
			}
			
			GameObject prefab = _asset2Prefab[prefabId];
			IWAsset asset = (Instantiate(prefab) as GameObject).GetComponent<IWAsset>();
			cache.Add( asset );
		}
		
		IWAsset ret = cache[cache.Count-1];
		cache.RemoveAt( cache.Count-1 );
		
		ret.gameObject.SetActive(true);
		
		return ret;
	}
	
	
	/// <summary>
	/// The same seed always picks the same prefab. For example, seed 10 with 3 prefabs picks index
	/// 1.
	/// </summary>
	public IWAsset GetRandomCellAsset( IWAssetType type, uint seed )
	{
		if (!_assetPrefabs.ContainsKey(type))
		{
			return null;	
		}
		
		List<GameObject> lst = _assetPrefabs[type];
		int rnd = (int)(seed % lst.Count);
		
		GameObject prefab = lst[rnd];
		IWAsset asset = prefab.GetComponent<IWAsset>();
		
		if (!_assetCache.ContainsKey(asset.PrefabId))
		{
			_assetCache.Add( asset.PrefabId, new List<IWAsset>() );
		}	
		
		List<IWAsset> cache = _assetCache[asset.PrefabId];
		
		if (cache.Count == 0)
		{
			asset = (Instantiate(prefab) as GameObject).GetComponent<IWAsset>();
			cache.Add( asset );
		}
		
		IWAsset ret = cache[cache.Count-1];
		cache.RemoveAt( cache.Count-1 );
		
		ret.gameObject.SetActive(true);
		
		return ret;
	}
	
	/// <summary>
	/// Hashes "x_y" with MD5. Each byte goes through SSTools.RotateLeft with a shift of 8 times its
	/// position, and the results are summed with uint wraparound. The sum is XORed with the map
	/// seed.
	/// </summary>
	private uint CalcRandomSeed( int x, int y )
	{
		byte[] b = SSTools.GetMD5(x.ToString()+"_"+y.ToString());	
		uint ret = 0;
		
		for (uint i = 0; i<b.Length;i++)
		{
			ret += SSTools.RotateLeft(b[i],(int)(i*8));
		}
		
		return _random ^ ret;
	}
	
	/// <summary>
	/// Returns the record already visited for this cell-and-entry when there is one, so its
	/// visitcount keeps growing across the walk.
	/// </summary>
	private IWRouteData GetRouteData( int x, int y, IWDirection ent )
	{
		string k = x.ToString()+"_"+y.ToString()+"_"+ent.ToString();
		
		if (_routeVisited.ContainsKey(k))
		{
			return _routeVisited[k];	
		}
		
		return new IWRouteData(x,y,ent);
	}
	
	/// <summary>
	/// Anything other than the four single sides, including 0, gives 0.
	/// </summary>
	public static IWDirection GetOppositeDirection( IWDirection exit )
	{
		if (exit == IWDirection.IWNorth)
		{
			return IWDirection.IWSouth;	
		}
		else
		if (exit == IWDirection.IWSouth)
		{
			return IWDirection.IWNorth;	
		}	
		else
		if (exit == IWDirection.IWEast)
		{
			return IWDirection.IWWest;	
		}	
		else
		if (exit == IWDirection.IWWest)
		{
			return IWDirection.IWEast;	
		}
	
		return (IWDirection)0;
	}
	
	/// <summary>
	/// The y difference is checked before x, so going from 0,0 to 1,1 gives North. A larger x gives
	/// West, which matches the neighbour mapping used elsewhere.
	/// </summary>
	public static IWDirection GetExitDirection( int fromX, int fromY, int toX, int toY)
	{
		IWDirection ret = (IWDirection)0;
		if (toY>fromY)
		{
			return IWDirection.IWNorth;	
		} 
		else
		if (toY<fromY)
		{
			return IWDirection.IWSouth;	
		} 
		else
		if (toX>fromX)
		{
			return IWDirection.IWWest;	
		} 
		else
		if (toX<fromX)
		{
			ret = IWDirection.IWEast;	
		}
	
		return ret;
	}
	
	/// <summary>
	/// Sides are checked in the order North, South, East, West. The first side with an exit whose
	/// entry lanes contain wp wins.
	/// </summary>
	public static bool GetCellEntry( IWCell cell, TrafficWaypoint wp, out IWDirection entry)
	{
		if (cell.IsExit(IWDirection.IWNorth) && cell.IsNorthEntry(wp))
		{
			entry = IWDirection.IWNorth;
			return true;
		}
		
		if (cell.IsExit(IWDirection.IWSouth) && cell.IsSouthEntry(wp))
		{
			entry = IWDirection.IWSouth;
			return true;
		}
		
		if (cell.IsExit(IWDirection.IWEast) && cell.IsEastEntry(wp))
		{
			entry = IWDirection.IWEast;
			return true;
		}
		
		if (cell.IsExit(IWDirection.IWWest) && cell.IsWestEntry(wp))
		{
			entry = IWDirection.IWWest;
			return true;
		}
		
		entry = (IWDirection)0;
		return false;
	}
	
	/// <summary>
	/// Runs each entry lane of c downstream inside c and returns the side of the first lane that
	/// reaches wp, or 0. The visited set is cleared once for all lanes.
	/// </summary>
	public IWDirection GetCellEntryFromWaypoint( TrafficWaypoint wp, IWCell c )
	{
		c.GetAllTrafficEntries(_roadData, _roadDataCache);
		_exitAvailableHelper.Clear();
		
		foreach (IWRoadData rd in _roadData)
		{
			if (rd.waypoint != null)
			{
				TrafficWaypoint ewp = rd.waypoint;
			
				if (ewp.Destinations != null && 
					ewp.Destinations.Length>0 && 
					_FindCellWaypoint(ewp, wp, c.Transf))
				{
					return rd.direction;	
				}
			}
		}
		
		return (IWDirection)0;
	}
	
	/// <summary>
	/// Picks a prefab id from the lists in _line2entry using i modulo the list length. There must
	/// be a list for this lane count.
	/// </summary>
	private int GetEntryCell( int lines, IWDirection entry, uint i )
	{
		List<int> l = _line2entry[lines][entry];
		return l[(int)(i%l.Count)];
	}
	
	/// <summary>
	/// Returns the cell that is already shown for this key. Otherwise it creates cell data if
	/// needed, choosing a prefab from lines, entry and the per-cell seed. It then takes an instance
	/// from the pool or makes one, initializes it, adds assets and NPCs, and registers it as
	/// visible. The altitude argument is replaced by the stored altitude.
	/// </summary>
	public IWCell GetCell( int x, int y, int altitude, int lines, IWDirection entry, IWCell fromCell )
	{	
		string cellkey = x.ToString()+"_"+y.ToString();
		
		uint ct = CalcRandomSeed(x, y);
			
		int cellType = 0;

		IWCellData cellData = null;
		
		if (_cells.ContainsKey( cellkey ))
		{
			cellData = _cells[cellkey];
			
			if (cellData.cell!=null)
			{
				return cellData.cell;	
			}
		} else {
			cellData = new IWCellData( GetEntryCell(lines, entry, ct), null );
			_cells.Add( cellkey, cellData );
		}
			cellType = _cells[cellkey].prefabid;
			
		if (!_cellCache.ContainsKey(cellType)) {
			_cellCache.Add(cellType, new List<IWCell>());
		}
		
		List<IWCell> cellList = _cellCache[cellType];
		
		if (cellList.Count == 0) {
			IWCell c = (Instantiate(_prefabs[cellType]) as GameObject).GetComponent<IWCell>();
			c.transform.parent = this.transform;
			cellList.Add(c);
		} 
		
		IWCell ret = cellList[cellList.Count-1];
		altitude = cellData.altitude;
			ret.Initialize(x, y, _worldX, _worldY, altitude, ct, cellData);
			ret.name = cellkey;
			ret.EnableDestinations = cellData.destinations;
			
		ret.gameObject.SetActive(true);
		cellList.RemoveAt(cellList.Count-1);
		_cells[cellkey].cell = ret;
		
		SpawnCellAssets(ret, cellData);

		// Pedestrians are set up only if a new NPC may still be created or pooled NPCs are
		// available.
		if (NPCCap > 0 || _npcCache.size > 0 )
		{
			SpawnCellNPCs( ret, cellData );
		}

		_visibleCells.Add( ret );
		
		if (_routeTarget != null)
		{
			// The new cell may lie on the path ahead, so its arrow and target callback are
			// refreshed from the node after the current one.
			UpdateNextPathCell( _routeTarget.pathidx+1, ret );
		}
		
		return ret;
	}

	/// <summary>
	/// Axis mapping: PositionY goes to local z and PositionZ to local y. rot goes to euler y,
	/// RotationY to euler x, and RotationZ to euler z. An asset id with no prefab is skipped
	/// silently.
	/// </summary>
	public void SpawnAsset( IWCell cell, IWAssetData ad )
	{
		IWAsset asset = GetCellAsset(ad.prefabid);
		
		if (asset != null)
		{
			asset.Idx = ad.idx;
			asset.Transf.parent = cell.Transf;	
			
			Vector3 pos = asset.Transf.localPosition;
			pos.x = ad.PositionX;
			pos.z = ad.PositionY;
			pos.y = ad.PositionZ;
			
		    asset.Transf.localPosition = pos;
			
			pos = asset.Transf.localEulerAngles;
			pos.y = ad.rot;
			pos.x = ad.RotationY;
			pos.z = ad.RotationZ;
			
			asset.Transf.localEulerAngles = pos;
			asset.gameObject.SetActive(true);
					
			if (ad.custom != null)
			{
				asset.DeSerializeCustom(ad.custom);	
			}
			
			cell.Assets.Add( asset );
		}	
	}
	
	/// <summary>
	/// Runs in two passes. The first places every target and maps it by id. The second turns target
	/// ids in NextTargets into objects, so targets can point to any target in the same cell. Ids
	/// must be unique within a cell. It then reserves between min and max target positions,
	/// inclusive, for NPCs.
	/// </summary>
	private void SpawnCellNPCs( IWCell cell, IWCellData iwcd )
	{
		if (iwcd.maxnpcs == 0)
		{
			return;	
		}
		
		cell.Pedestrians = true;
		cell.MaxPedestrians = iwcd.maxnpcs;
		cell.MinPedestrians = iwcd.minnpcs;
		
		_npctmap.Clear();

		foreach (IWNPCData d in iwcd.npctargets)
		{
			IWNPCTarget t = GetNPCTarget();
			t.Id = d.id;

			Vector3 pos = t.Transf.localPosition;
			pos.x = d.posx;
			pos.y = d.posy;
			pos.z = d.posz;
			t.Transf.parent = cell.Transf;
			t.Transf.localPosition = pos;
			
			_npctmap.Add(t.Id, t);
		}
		
		foreach (IWNPCData d in iwcd.npctargets)
		{
			IWNPCTarget t = _npctmap[d.id];
			
			// The array is reused when its length already matches.
			if (t.NextTargets.Length != d.targets.Count)
			{
				t.NextTargets = new NPCMovementTarget[ d.targets.Count ];	
			}
				 
			int n = 0;
				
			foreach (int idx in d.targets)
			{
				t.NextTargets[n] = _npctmap[idx];
				n++;
			}
			
			cell.NPCTargets.Add( t );
			t.gameObject.SetActive(false);
		}
		
		if (Application.isPlaying)
		{
			int count = UnityEngine.Random.Range( cell.MinPedestrians, cell.MaxPedestrians+1 );
			
			for (int i = 0; i<count; i++)
			{
				IWNPCTarget t = null;
				int tcount = 0;
				
				do 
				{
					t = cell.NPCTargets[UnityEngine.Random.Range(0, cell.NPCTargets.size)];	
					tcount++;
					// After the sixth random pick that lands on a used target, the remaining
					// positions are not reserved.
					if (tcount > 5) 
					{
						// prevent infinite loop if all targets are used
						return;	
					}
				} while (t.Used);
				
				t.Used = true;				
				
				Vector3 v = t.Transf.localPosition;
				// Positions are raised 0.25 above the target.
				v.y+=0.25f;
				IWNPCTargetPos tp = new IWNPCTargetPos(v, t);
				cell.NpcTargetPositions.Add(tp);
			}
		}
	}
	
	/// <summary>
	/// Reuses a pooled NPC first. Otherwise it creates one while NPCCap is above zero, and returns
	/// null once the cap is used up.
	/// </summary>
	public IWNPCMovement GetNPC()
	{
		IWNPCMovement ret = null;
		
		if (_npcCache.size > 0)
		{
			ret = _npcCache.Pop();
			ret.gameObject.SetActive(true);
		} 
		else
		if (NPCCap > 0)
		{
			ret = (Instantiate(NPCPrefabs[UnityEngine.Random.Range(0, NPCPrefabs.Length)]) as GameObject).GetComponent<IWNPCMovement>();
			ret.gameObject.SetActive(true);
			
			NPCCap--;
		}
		
		if (ret != null)
		{
			ret.SetDead(false);
		}
		
		return ret;
	}
	
	public IWNPCTarget GetNPCTarget()
	{
		IWNPCTarget t = null;
		
		if (_npcTargetCache.size > 0)
		{
			return _npcTargetCache.Pop();	
		}
		
		t = (Instantiate(NPCWaypoint) as GameObject).GetComponent<IWNPCTarget>();
		// The marker is visible only outside play mode.
		t.renderer.enabled = !Application.isPlaying;
		
		return t;
	}
	
	public void ReleaseNPCTarget( IWNPCTarget t )
	{
		t.Used = false;
		_npcTargetCache.Add(t);	
	}
	
	/// <summary>
	/// Detaches the NPC and makes it inactive. It also clears PrevTarget, so a reused NPC starts
	/// without one.
	/// </summary>
	public void ReleaseNPC( IWNPCMovement t )
	{
		t.PrevTarget = null;
		_npcCache.Add(t);
		t.Transf.parent = null;
		t.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Undoes GetCell. The cell is hidden and unlinked from its data. Its assets, traffic, NPC
	/// targets and NPCs go back to their pools or owners, and it is returned to the cell pool. The
	/// key is read first, and the rest of the method indexes _cells through it.
	/// </summary>
	public void ReleaseCell( IWCell cell )
	{
		string k = cell.GetKey();
		cell.gameObject.SetActive(false);
		cell.gameObject.name = "_cached_";
		_cells[k].cell = null;
		
		foreach (IWAsset a in cell.Assets) {
			a.Transf.parent = null;
			a.gameObject.SetActive(false);
			// The asset pool list already exists, because every asset came from GetCellAsset or
			// GetRandomCellAsset, and those create it.
			_assetCache[a.PrefabId].Add(a);
		}
		
		TrafficSystem ts = TrafficSystem.Instance();
		if (ts != null) {
			ts.ReleaseCell(cell.Transf);
		}
		
		if (cell.Pedestrians)
		{	
			foreach (IWNPCTarget t in cell.NPCTargets) 
			{
				t.Transf.parent = null;
				ReleaseNPCTarget(t);
			}
			
			cell.NPCTargets.Clear();
			cell.Pedestrians = false;
		}
		
		if (cell.NpcTargetPositions!=null && cell.NpcTargetPositions.size>0)
		{
			foreach (IWNPCTargetPos t in cell.NpcTargetPositions)
			{
				if (t.NPC != null)
				{
					ReleaseNPC(t.NPC);
				}
			}
			
			cell.NpcTargetPositions.Clear();
		}
		
		cell.Reset();
		_cellCache[ _cells[k].prefabid ].Add(cell);
		
		_visibleCells.Remove(cell);
	}
	
	/// <summary>
	/// Removes the spawn point and releases every visible cell. The loop runs backwards because
	/// ReleaseCell removes each cell from _visibleCells.
	/// </summary>
	public void ResetMap( )
	{
		if (_spawnPoint != null)
		{
			DestroyImmediate(_spawnPoint.gameObject);	
		}
		
		_spawnWaypoint = null;
		_spawnPoint = null;
		
		for (int i = _visibleCells.size-1; i>=0; i--)
		{
			IWCell o = _visibleCells[i];
			o.HideDirectionArrow();
			ReleaseCell(o);
		}
		
		_visibleCells.Clear();
	}
	
	public void HideDirectionArrows()
	{
		foreach (var o in _visibleCells)
		{
			o.HideDirectionArrow();
		}
	}
}
