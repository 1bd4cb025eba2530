/*
 * Keeps one square tile of a streamed grid world, 108 units wide, placed from its grid coordinates
 * relative to a moving origin. It links the tile to its four neighbours and wires its traffic exit
 * waypoints to the neighbour's entry waypoints on the facing side. Every frame Update measures the
 * player's squared horizontal distance to the tile. Near the player it asks IWManager for the
 * nearest missing neighbour and fills pedestrian slots with NPCs. Far from the player it unlinks
 * itself and hands itself back through ReleaseCell, and Reset clears that state so the object can
 * be set up again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IWCell:MonoBehaviour {
  public int PrefabId;
  /// <summary>
  /// Added to this cell's altitude to give the altitude a neighbour is requested at in Update.
  /// </summary>
  public int AltitudeOffset;
  public IWDirection AltitudeExits;
  public IWDestination[] Destinations;

  /// <summary>
  /// Starts at 1; only the accessors read or write it here.
  /// </summary>
  private int _maxpedestrians=1;
  private bool _pedestrians;
  private int _minpedestrians;
  /// <summary>
  /// Guards SuspendNPCs and ResumeNPCs so each acts once per state change, and stops Update from
  /// placing pedestrians while set.
  /// </summary>
  private bool _npcSuspended;
  private Transform _transf;
  private int _x;
  private int _y;
  private uint _randomseed;
  /// <summary>
  /// Starts true; Update sets it to whether more than one open exit still lacked a neighbour on the
  /// last spawn check, and Reset sets it true again only when Destinations is not null.
  /// </summary>
  private bool _isLoading=true;
  private IWManager _manager;
  private BetterList<IWAsset> _assets;
  private BetterList<IWNPCTargetPos> _npcs;

  [HideInInspector][SerializeField] IWDirection _exits;
  [HideInInspector][SerializeField] IWCell _linkedAssets;//If Cell is linked to Assets of another cell
  [HideInInspector][SerializeField] bool _enableDestinations;

  /// <summary>
  /// Four lane slots per side; exit slot i on one side is wired to slot i of the neighbour's
  /// entries on the opposite side, so both cells must use the same slot order.
  /// </summary>
  [HideInInspector][SerializeField] TrafficWaypoint[] _trafficNorthExits=new TrafficWaypoint[4];
  [HideInInspector][SerializeField] TrafficWaypoint[] _trafficSouthExits=new TrafficWaypoint[4];
  [HideInInspector][SerializeField] TrafficWaypoint[] _trafficWestExits=new TrafficWaypoint[4];
  [HideInInspector][SerializeField] TrafficWaypoint[] _trafficEastExits=new TrafficWaypoint[4];
  [HideInInspector][SerializeField] TrafficWaypoint[] _trafficNorthEntries=new TrafficWaypoint[4];
  [HideInInspector][SerializeField] TrafficWaypoint[] _trafficSouthEntries=new TrafficWaypoint[4];
  [HideInInspector][SerializeField] TrafficWaypoint[] _trafficWestEntries=new TrafficWaypoint[4];
  [HideInInspector][SerializeField] TrafficWaypoint[] _trafficEastEntries=new TrafficWaypoint[4];
  private int _altitude;
  /// <summary>
  /// Neighbour slots are fixed by index: 0 North, 1 South, 2 West, 3 East; Update, Remove and the
  /// side properties rely on this order.
  /// </summary>
  private IWCell[] _neighbours=new IWCell[4];
  private BetterList<IWNPCTarget> _npcTargets=new BetterList<IWNPCTarget>();
  #region transient caches
  private float _spwnassetTime;
  private IWCellData _iwcd;
  /// <summary>
  /// Time.time deadlines; Update throttles the pedestrian check to once per second and neighbour
  /// spawning to once per half second.
  /// </summary>
  private float _nextNPCCheck;
  private float _nextCellSpawn;
  protected GameObject _activeDirectionArrow=null;
  /// <summary>
  /// Arrow instances keyed by entry*10+exit, so each entry and exit pair is instantiated once and
  /// then reactivated.
  /// </summary>
  protected Dictionary<int,GameObject> _directionArrows = new Dictionary<int, GameObject>();
  #endregion

  /// <summary>
  /// Created on first use, so callers never see null even before any asset is added.
  /// </summary>
  public BetterList<IWAsset> Assets {
    get {
      if(_assets==null)
        _assets = new BetterList<IWAsset>();
      return _assets;
    }
  }

    /// <summary>
    /// Setting a neighbour also rewires traffic: each non-null east exit i gets a single
    /// destination, the new neighbour's west entry i; setting null drops every east exit's
    /// destinations.
    /// </summary>
    public IWCell East {
        get { return _neighbours[3]; }
	set {
          _neighbours[3] = value;
          if(value!=null) {
            for(int i=0;i<_trafficEastExits.Length;i++)
              if(_trafficEastExits[i]!=null)
              _trafficEastExits[i].Destinations = new TrafficWaypoint[] { value._trafficWestEntries[i] };
          } else {
            foreach(TrafficWaypoint w in _trafficEastExits)
              if(w!=null)
                w.Destinations = null;
          }
        }
    }

    public TrafficWaypoint[] TrafficEastEntries {
        get { return _trafficEastEntries; }
    }

    public TrafficWaypoint[] TrafficEastExits {
        get { return _trafficEastExits; }
    }

    /// <summary>
    /// Matches by reference across the four slots; a null w returns true whenever any slot is
    /// empty.
    /// </summary>
    public bool IsEastEntry(TrafficWaypoint w)
    {
        foreach (TrafficWaypoint entry in _trafficEastEntries)
          if (entry == w)
              return true;
        return false;
    }

    public bool IsWestEntry(TrafficWaypoint w)
    {
        foreach (TrafficWaypoint entry in _trafficWestEntries)
          if (entry == w)
              return true;
        return false;
    }

    public TrafficWaypoint[] TrafficNorthEntries {
        get { return _trafficNorthEntries; }
    }

    public TrafficWaypoint[] TrafficNorthExits {
        get { return _trafficNorthExits; }
    }

    public bool IsNorthEntry(TrafficWaypoint w)
    {
        foreach (TrafficWaypoint entry in _trafficNorthEntries)
          if (entry == w)
              return true;
        return false;
    }

    public TrafficWaypoint[] TrafficSouthEntries {
        get { return _trafficSouthEntries; }
    }

    public TrafficWaypoint[] TrafficSouthExits {
        get { return _trafficSouthExits; }
    }

    public bool IsSouthEntry(TrafficWaypoint w)
    {
        foreach (TrafficWaypoint entry in _trafficSouthEntries)
          if (entry == w)
              return true;
        return false;
    }

    public TrafficWaypoint[] TrafficWestEntries {
        get { return _trafficWestEntries; }
    }

    public TrafficWaypoint[] TrafficWestExits {
        get { return _trafficWestExits; }
    }

    /// <summary>
    /// Caches the component's transform on first access; Awake fills the cache as well.
    /// </summary>
    public UnityEngine.Transform Transf {
        get {
            if (this._transf == null)
            {
                this._transf = base.transform;
            }
            return _transf;
        }
    }
    /// <summary>
    /// Mirror of East: west exit i points at the neighbour's east entry i.
    /// </summary>
    public IWCell West {
        get { return _neighbours[2]; }
        set
        {
          _neighbours[2] = value;
          if(value!=null) {
            for(int i=0;i<_trafficWestExits.Length;i++)
              if(_trafficWestExits[i]!=null)
              _trafficWestExits[i].Destinations = new TrafficWaypoint[] { value._trafficEastEntries[i] };
          } else {
              foreach (TrafficWaypoint w in _trafficWestExits)
                if (w != null)
                  w.Destinations = null;
          }
        }
    }
    public int X {
        get { return _x; }
    }
    public int Y {
        get { return _y; }
    }

    /// <summary>
    /// Reference point Update measures player distance from; it reads the same cache as Transf, and
    /// subclasses may override it.
    /// </summary>
    protected virtual Transform Origin {
      get {
            if (this._transf == null)
            {
                this._transf = base.transform;
            }
            return _transf;
      }
    }
    public int Altitude {
      get { return _altitude; }
    }

    public IWDirection Exits {
      get { return _exits; }
      set { _exits=value; }
    }

    //If Cell is linked to Assets of another cell. Set to null for default Behaviour
    public IWCell LinkedAssets {
      get { return _linkedAssets; }
      set { _linkedAssets=value; }
    }

    public bool EnableDestinations {
      get { return _enableDestinations; }
      set { _enableDestinations=value; }
    }


  /// <summary>
  /// A one-element destination array is kept and only its slot is nulled; any other length,
  /// including zero, is replaced by null.
  /// </summary>
  private void ClearDestinations(TrafficWaypoint[] dests)
  {
      foreach (TrafficWaypoint w in dests)
        if (w!=null)
        {
            if (w.Destinations != null && w.Destinations.Length == 1)
            {
                w.Destinations[0] = null;
            }
            else
            {
                w.Destinations = null;
            }
        }
  }

  /// <summary>
  /// Linear search by Idx; returns the first match, or null when no asset has that index.
  /// </summary>
  public IWAsset GetAsset(int idx) {
    foreach(IWAsset a in Assets)
      if(a.Idx==idx)
        return a;
    return null;
  }

  /// <summary>
  /// Text key from the grid coordinates, for example x 3 and y -2 give "3_-2".
  /// </summary>
  public string GetKey() {
        return this._x.ToString() + "_" + this._y.ToString();
    }

  /// <summary>
  /// Must run before the cell is used: it stores the grid data, seed and altitude, places the
  /// transform and sets the asset spawn time half a second ahead.
  /// </summary>
  public void Initialize(int x, int y, int ox, int oy, int altitude, uint seed, IWCellData cd) {
    _iwcd=cd;
    _randomseed=seed;
    _x=x;
    _y=y;
    _altitude=altitude;
    // Grid y maps to world x and grid x to world z; for x 5, y 2 and origin (3, 0) the cell lands
    // at (216, altitude, 216).
    Vector3 v = new Vector3((_y-oy)*108.0f,_altitude,(_x-ox)*108.0f);
    this.Transf.position=v;
    _spwnassetTime = Time.time + 0.5f;
  }

  public bool IsLoading {
      get { return _isLoading; }
  }

  public static int SpawnId(int x, int y)
    {
        // Packs |x| above bit 10, |y| from bit 2 and the two signs into the low bits; x -3, y 5
        // gives 3072 + 20 + 2 = 3094. Results stay distinct only while |y| is below 256.
        return (System.Math.Abs(x) << 10) + (System.Math.Abs(y) << 2) + (x < 0 ? 2 : 0) + (y < 0 ? 1 : 0);
    }

  /// <summary>
  /// Looks up the IWManager singleton lazily and keeps it for later calls.
  /// </summary>
  private IWManager Manager {
    get {
      if(_manager==null) {
        _manager=IWManager.Instance;
      }
      return _manager;
    }
  }

  public int MaxPedestrians
  {
      get { return _maxpedestrians; }
      set { _maxpedestrians = value; }
  }

  public int MinPedestrians
  {
      get { return _minpedestrians; }
      set { _minpedestrians = value; }
  }

  public bool Pedestrians {
      get { return _pedestrians; }
      set { _pedestrians=value; }
  }

  public BetterList<IWNPCTargetPos> NpcTargetPositions {
    get {
      if(_npcs==null)
        _npcs = new BetterList<IWNPCTargetPos>();
      return _npcs;
    }
  }

  public BetterList<IWNPCTarget> NPCTargets {
    get { return _npcTargets; }
  }

  public uint RandomSeed {
      get { return _randomseed; }
  }

  /// <summary>
  /// Only clears matching neighbour slots; unlike the side setters it leaves the traffic
  /// destinations alone.
  /// </summary>
  public void Remove(IWCell cell) {
    for(int i=0;i<this._neighbours.Length;i++)
      if(_neighbours[i]==cell)
        _neighbours[i]=null;
  }

  /// <summary>
  /// Unlinks this cell from each neighbour through the neighbour's opposite setter, which also
  /// clears that neighbour's exit destinations, then clears local links, coordinates, assets and
  /// this cell's exit destinations.
  /// </summary>
  public void Reset() {
    if(this.North!=null)
      this.North.South=null;
    if(this.South!=null)
      this.South.North=null;
    if(this.West!=null)
      this.West.East=null;
    if(this.East!=null)
      this.East.West=null;
    for(int i=0;i<_neighbours.Length;i++)
      _neighbours[i]=null;
    _x=0;
    _y=0;
    _altitude=0;
    this.Assets.Clear();
    this.ClearDestinations(_trafficWestExits);
    this.ClearDestinations(_trafficEastExits);
    this.ClearDestinations(_trafficNorthExits);
    this.ClearDestinations(_trafficSouthExits);

    // Destination assets, EnableDestinations, the loading flag and the suspend flag are reset only
    // when a Destinations array exists.
    if(Destinations!=null) {
      foreach(IWDestination d in Destinations)
        d.Asset=null;
      this.EnableDestinations=false;
      _isLoading=true;
      _npcSuspended=false;
    }
  }

  /// <summary>
  /// Repositions against a new origin with the same formula as Initialize, keeping grid coordinates
  /// and altitude.
  /// </summary>
  public void ResetOrigin(int x, int y) {
    Vector3 v = new Vector3((_y-y)*108.0f,_altitude,(_x-x)*108.0f);
    this.Transf.position=v;
  }

  /// <summary>
  /// Pools IWRoadData objects: every entry of res is first moved into cache, then reused from the
  /// end of cache before new ones are made. The returned list is res itself, holding the non-null
  /// exit waypoints of each open side in North, South, West, East order.
  /// </summary>
  public BetterList<IWRoadData> GetAllTrafficExits(BetterList<IWRoadData> res,BetterList<IWRoadData> cache) {
    foreach(IWRoadData r in res)
      cache.Add(r);
    res.Clear();

                        if (this.IsExit(IWDirection.IWNorth))
                        {
                            foreach (TrafficWaypoint w in _trafficNorthExits)
                            {
                                if (w != null)
                                {
                                    IWRoadData rd = null;
                                    // Takes the last cached item and pops it, so reuse costs no
                                    // allocation.
                                    if (cache.size > 0)
                                    {
                                        rd = cache[cache.size - 1];
                                        cache.Pop();
                                    }
                                    else
                                        rd = new IWRoadData();

                                    rd.direction = IWDirection.IWNorth;
                                    rd.waypoint = w;
                                    res.Add(rd);
                                }
                            }
                        }
                        if (this.IsExit(IWDirection.IWSouth))
                        {
                            foreach (TrafficWaypoint w in _trafficSouthExits)
                            {
                                if (w != null)
                                {
                                    IWRoadData rd = null;
                                    if (cache.size > 0)
                                    {
                                        rd = cache[cache.size - 1];
                                        cache.Pop();
                                    }
                                    else
                                        rd = new IWRoadData();

                                    rd.direction = IWDirection.IWSouth;
                                    rd.waypoint = w;
                                    res.Add(rd);
                                }
                            }
                        }
                        if (this.IsExit(IWDirection.IWWest))
                        {
                            foreach (TrafficWaypoint w in _trafficWestExits)
                            {
                                if (w != null)
                                {
                                    IWRoadData rd = null;
                                    if (cache.size > 0)
                                    {
                                        rd = cache[cache.size - 1];
                                        cache.Pop();
                                    }
                                    else
                                        rd = new IWRoadData();

                                    rd.direction = IWDirection.IWWest;
                                    rd.waypoint = w;
                                    res.Add(rd);
                                }
                            }
                        }
                        if (this.IsExit(IWDirection.IWEast))
                        {
                            foreach (TrafficWaypoint w in _trafficEastExits)
                            {
                                if (w != null)
                                {
                                    IWRoadData rd = null;
                                    if (cache.size > 0)
                                    {
                                        rd = cache[cache.size - 1];
                                        cache.Pop();
                                    }
                                    else
                                        rd = new IWRoadData();

                                    rd.direction = IWDirection.IWEast;
                                    rd.waypoint = w;
                                    res.Add(rd);
                                }
                            }
                        }
     return res;
  }

  /// <summary>
  /// Same pooling and side order as GetAllTrafficExits, but it lists entry waypoints; a side's
  /// entries are included only if that side is an open exit.
  /// </summary>
  public BetterList<IWRoadData> GetAllTrafficEntries(BetterList<IWRoadData> res,BetterList<IWRoadData> cache) {
    foreach(IWRoadData r in res)
      cache.Add(r);
    res.Clear();

    if(this.IsExit(IWDirection.IWNorth)) {
      foreach(TrafficWaypoint w in _trafficNorthEntries)
        if(w!=null) {
          IWRoadData rd=null;
          if(cache.size>0) {
            rd=cache[cache.size-1];
            cache.Pop();
          }
          else
            rd=new IWRoadData();

          rd.direction=IWDirection.IWNorth;
          rd.waypoint=w;
          res.Add(rd);
        }
    }
    if(this.IsExit(IWDirection.IWSouth)) {
      foreach(TrafficWaypoint w in _trafficSouthEntries)
        if(w!=null) {
          IWRoadData rd=null;
          if(cache.size>0) {
            rd=cache[cache.size-1];
            cache.Pop();
          }
          else
            rd=new IWRoadData();

          rd.direction=IWDirection.IWSouth;
          rd.waypoint=w;
          res.Add(rd);
        }
    }
    if(this.IsExit(IWDirection.IWWest)) {
      foreach(TrafficWaypoint w in _trafficWestEntries)
        if(w!=null) {
          IWRoadData rd=null;
          if(cache.size>0) {
            rd=cache[cache.size-1];
            cache.Pop();
          }
          else
            rd=new IWRoadData();

          rd.direction=IWDirection.IWWest;
          rd.waypoint=w;
          res.Add(rd);
        }
    }
    if(this.IsExit(IWDirection.IWEast)) {
      foreach(TrafficWaypoint w in _trafficEastEntries)
        if(w!=null) {
          IWRoadData rd=null;
          if(cache.size>0) {
            rd=cache[cache.size-1];
            cache.Pop();
          }
          else
            rd=new IWRoadData();

          rd.direction=IWDirection.IWEast;
          rd.waypoint=w;
          res.Add(rd);
        }
    }
    return res;
  }

  /// <summary>
  /// Bit test on the exit flags; with exits North and East set, IsExit for West is false and for
  /// East is true.
  /// </summary>
  public bool IsExit(IWDirection exit) {
    return (this._exits&exit)>0;
  }

  public bool IsNorthExit(TrafficWaypoint w) {
    foreach (TrafficWaypoint exit in _trafficNorthExits)
      if (exit == w)
          return true;
    return false;
  }

  public bool IsSouthExit(TrafficWaypoint w) {
    foreach (TrafficWaypoint exit in _trafficSouthExits)
      if (exit == w)
          return true;
    return false;
  }

  public bool IsWestExit(TrafficWaypoint w) {
    foreach (TrafficWaypoint exit in _trafficWestExits)
      if (exit == w)
          return true;
    return false;
  }

  public bool IsEastExit(TrafficWaypoint w) {
    foreach (TrafficWaypoint exit in _trafficEastExits)
      if (exit == w)
          return true;
    return false;
  }

  /// <summary>
  /// Fills the transform cache early so Transf and Origin do not need their lazy path.
  /// </summary>
  void Awake ()
    {
    _transf=base.transform;
  }

  // Use this for initialization
  void Start ()
    {
  }

  /// <summary>
  /// Counts open exits and shows an arrow only at junctions with more than two, and only when both
  /// entry and exit are set. The entry side picks the arrow's yaw; the entry and exit pair picks
  /// one of three prefabs.
  /// </summary>
  public virtual void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit) {
    int c=0;
    c+=IsExit(IWDirection.IWNorth)?1:0;
    c+=IsExit(IWDirection.IWSouth)?1:0;
    c+=IsExit(IWDirection.IWWest)?1:0;
    c+=IsExit(IWDirection.IWEast)?1:0;
    if(c>2 && cellentry!=0 && cellexit!=0) {
      GameObject prefab = null;
      float rotorigin = 0;
      // Going straight across, such as North to South or West to East, always uses prefab 2; turns
      // use 0 or 1 depending on side.
      if(cellentry==IWDirection.IWNorth) {
        rotorigin=270;
        if(cellexit==IWDirection.IWSouth)
          prefab=Manager.DirectionPrefabs[2];
        else if(cellexit==IWDirection.IWWest)
          prefab=Manager.DirectionPrefabs[1];
        else if(cellexit==IWDirection.IWEast)
          prefab=Manager.DirectionPrefabs[0];
      } else if(cellentry==IWDirection.IWSouth) {
        rotorigin=90;
        if(cellexit==IWDirection.IWNorth)
          prefab=Manager.DirectionPrefabs[2];
        else if(cellexit==IWDirection.IWWest)
          prefab=Manager.DirectionPrefabs[0];
        else if(cellexit==IWDirection.IWEast)
          prefab=Manager.DirectionPrefabs[1];
      } else if(cellentry==IWDirection.IWWest) {
        rotorigin=180;
        if(cellexit==IWDirection.IWSouth)
          prefab=Manager.DirectionPrefabs[1];
        else if(cellexit==IWDirection.IWNorth)
          prefab=Manager.DirectionPrefabs[0];
        else if(cellexit==IWDirection.IWEast)
          prefab=Manager.DirectionPrefabs[2];
      } else if(cellentry==IWDirection.IWEast) {
        rotorigin=0;
        if(cellexit==IWDirection.IWSouth)
          prefab=Manager.DirectionPrefabs[0];
        else if(cellexit==IWDirection.IWWest)
          prefab=Manager.DirectionPrefabs[2];
        else if(cellexit==IWDirection.IWNorth)
          prefab=Manager.DirectionPrefabs[1];
      }
      if(prefab!=null) {
	GameObject o=null;
        // Cache key for the arrow; an unknown pair leaves prefab null and nothing is shown.
        int k=((int)cellentry)*10+((int)cellexit);
        if (_directionArrows.ContainsKey(k))
        {
            o=_directionArrows[k];
        }
        
        // Built on first use as a child of the cell, 2.9 units up, rotated by the entry side, then
        // kept for later calls.
        if (o == null)
        {
            o = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            o.transform.parent = this.Transf;
            o.transform.localEulerAngles = new Vector3(0, rotorigin, 0);
            o.transform.localPosition = new Vector3(0, 2.9f, 0);
            _directionArrows.Add(k, o);
        }

        o.SetActive(true);
        // Records only the latest arrow shown; HideDirectionArrow deactivates that one.
        _activeDirectionArrow=o;
      }
    }
  }
  /// <summary>
  /// Deactivates the last arrow shown, if any, and forgets it.
  /// </summary>
  public virtual void HideDirectionArrow() {
    if(_activeDirectionArrow!=null)
      _activeDirectionArrow.SetActive(false);
    _activeDirectionArrow=null;
  }

  /// <summary>
  /// North exit i points at the neighbour's south entry i; null drops the north exits'
  /// destinations.
  /// </summary>
  public IWCell North {
        get { return _neighbours[0]; }
	set {
          _neighbours[0] = value;
          if(value!=null) {
            for(int i=0;i<_trafficNorthExits.Length;i++)
              if(_trafficNorthExits[i]!=null)
              _trafficNorthExits[i].Destinations = new TrafficWaypoint[] { value._trafficSouthEntries[i] };
          } else {
            foreach(TrafficWaypoint w in _trafficNorthExits)
              if(w!=null)
                w.Destinations = null;
          }
        }
  }

  public IWCell South {
        get { return _neighbours[1]; }
	set {
          _neighbours[1] = value;
          if(value!=null) {
            for(int i=0;i<_trafficSouthExits.Length;i++)
              if(_trafficSouthExits[i]!=null)
              _trafficSouthExits[i].Destinations = new TrafficWaypoint[] { value._trafficNorthEntries[i] };
          } else {
            foreach(TrafficWaypoint w in _trafficSouthExits)
              if(w!=null)
                w.Destinations = null;
          }
        }
  }

  /// <summary>
  /// Resumes only when suspended, and only NPCs attached to this cell's target positions.
  /// </summary>
  public void ResumeNPCs() {
    if(_npcSuspended) {
      _npcSuspended=false;
      if(_npcs!=null) {
	foreach(IWNPCTargetPos tp in _npcs)
          if(tp.NPC!=null)
	    tp.NPC.Resume();
      }
    }
  }

  /// <summary>
  /// Idempotent: a second call while already suspended does nothing.
  /// </summary>
  public void SuspendNPCs() {
    if(!_npcSuspended) {
      _npcSuspended=true;
      if(_npcs!=null) {
	foreach(IWNPCTargetPos tp in _npcs)
          if(tp.NPC!=null)
	    tp.NPC.Suspend();
      }
    }
  }

  /// <summary>
  /// Per-frame streaming step: spawn a neighbour near the player, place pedestrians, or release the
  /// cell when far away. Returns at once when no player exists.
  /// </summary>
  private void Update()
  {
    IWPlayer player=IWPlayer.Instance;
    if(player==null) return;
    // Cheap distance calculation
    float xdiff, ydiff;
    xdiff=Origin.position.x-player.Transf.position.x;    // Difference in x
    xdiff*=xdiff;                   // xdiff Squared
    ydiff=Origin.position.z-player.Transf.position.z;    // Difference in y
    ydiff*=ydiff;                   // ydiff Squared
    // Squared distance avoids a square root; with the cell at (0, 0) and the player at x 30, z 10
    // this gives 900 + 100 = 1000.
    float distance = xdiff + ydiff;
    if(distance < 1024*6.25f && _nextCellSpawn<Time.time) { // Only spawn neighbours for cells within 80 units of the player
      // At most one neighbour is requested per half second, the one on the open, unlinked side
      // closest to the player.
      _nextCellSpawn=Time.time+0.5f;
      IWDirection closestexit=0;
      float closestexitdist=float.MaxValue;
      int exitcount=0;
      // Each candidate side compares the player with that side's neighbour grid coordinates scaled
      // by 108; sides that already have a neighbour are skipped.
      if(this.IsExit(IWDirection.IWNorth) && _neighbours[0]==null) {
	exitcount++;
        float d=SSTools.cDistanceSq(player.Transf.position.x, player.Transf.position.z,(_y+1)*108, (this._x)*108);
	if(d<closestexitdist) {
	  closestexitdist=d;
	  closestexit=IWDirection.IWNorth;
	}
      }
      if(this.IsExit(IWDirection.IWSouth) && _neighbours[1]==null) {
	exitcount++;
        float d=SSTools.cDistanceSq(player.Transf.position.x, player.Transf.position.z,(_y-1)*108, (this._x)*108);
	if(d<closestexitdist) {
	  closestexitdist=d;
	  closestexit=IWDirection.IWSouth;
	}
      }
      if(this.IsExit(IWDirection.IWWest) && _neighbours[2]==null) {
	exitcount++;
        float d=SSTools.cDistanceSq(player.Transf.position.x, player.Transf.position.z,(_y)*108, (this._x+1)*108);
	if(d<closestexitdist) {
	  closestexitdist=d;
	  closestexit=IWDirection.IWWest;
	}
      }
      if(this.IsExit(IWDirection.IWEast) && _neighbours[3]==null) {
	exitcount++;
        float d=SSTools.cDistanceSq(player.Transf.position.x, player.Transf.position.z,(_y)*108, (this._x-1)*108);
	if(d<closestexitdist) {
	  closestexitdist=d;
	  closestexit=IWDirection.IWEast;
	}
      }
      // Counts the open exits before this spawn; with two unlinked exits the cell stays loading
      // even after one is filled now.
      _isLoading=exitcount>1;
      switch(closestexit) {
	case IWDirection.IWNorth: {
	  // Requests the cell one step north at the adjusted altitude, giving it this side's exit
	  // array length and the side, South, it must connect back through.
	  IWCell cn=Manager.GetCell(_x,_y+1, _altitude+this.AltitudeOffset, SSTools.GetArrayLength(_trafficNorthExits), IWDirection.IWSouth, null );
	  // Both links are needed: this cell's exits then point into cn, and cn's exits point back
	  // into this cell's entries.
	  this.North=cn;
	  cn.South=this;
	}
	break;
	case IWDirection.IWSouth: {
	  IWCell cn=Manager.GetCell(_x,_y-1, _altitude+this.AltitudeOffset, SSTools.GetArrayLength(_trafficSouthExits), IWDirection.IWNorth, null );
	  this.South=cn;
	  cn.North=this;
	}
	break;
	case IWDirection.IWWest: {
	  IWCell cn=Manager.GetCell(_x+1,_y, _altitude+this.AltitudeOffset, SSTools.GetArrayLength(_trafficWestExits), IWDirection.IWEast, null );
	  this.West=cn;
	  cn.East=this;
	}
	break;
	case IWDirection.IWEast: {
	  IWCell cn=Manager.GetCell(_x-1,_y, _altitude+this.AltitudeOffset, SSTools.GetArrayLength(_trafficEastExits), IWDirection.IWWest, null );
	  this.East=cn;
	  cn.West=this;
	}
	break;
     }
  }
  // Also needs the pedestrian flag and no suspension; it fills at most every empty target slot,
  // once per second.
  if(_pedestrians && !_npcSuspended && distance < 1024*6.25f && _nextNPCCheck<Time.time) { // Place the cell's pedestrians near the player
    _nextNPCCheck=Time.time+1.0f;
    foreach(IWNPCTargetPos tp in NpcTargetPositions)
      if(tp.NPC==null && (tp.NPC=Manager.GetNPC())!=null) {
        // The NPC becomes a child of the cell, so it moves with the cell when the origin shifts.
        tp.NPC.Transf.parent=Transf;
        tp.NPC.Transf.localPosition=tp.Pos;
        tp.NPC.SetTarget(tp.Target);
      }
  }
  // Check for destruction of this cell
      if(distance>188*188)
      {
          // Past 188 units, 35344 squared, each neighbour drops its reference to this cell before
          // the manager takes it back.
          foreach (IWCell cell in _neighbours)
          {
              if (cell != null)
              {
                  cell.Remove(this);
              }
          }
          Manager.ReleaseCell(this);
      }
  }
}
