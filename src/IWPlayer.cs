/*
 * Tracks the player's current traffic waypoint from CarGameManager and reports any change of
 * enclosing IWCell to IWManager. If the new cell is still loading, the report is held back and
 * waypoint tracking pauses until loading ends.
 */
using UnityEngine;

public class IWPlayer : MonoBehaviour
{
    private IWCell _cell;
    private CarGameManager _cgm;
    private static IWPlayer _instance;
    private Transform _transf;
    private TrafficWaypoint _waypoint;
    private bool _updated = true;

    public IWCell Cell {
        get {
            return _cell;
        }
    }

    public static IWPlayer Instance {
        get {
            return _instance;
        }
    }

    public Transform Transf {
        get {
            if (_transf == null) _transf = transform;
            return _transf;
        }
    }

    public TrafficWaypoint Waypoint {
        get {
            return _waypoint;
        }
    }

    // Use this for initialization
    void Awake()
    {
        _instance = this;
    }

    void OnDisable()
    {
        // Another instance may have registered since, so the reference is cleared only if it still
        // points here.
        if (_instance == this)
            _instance = null;
    }
    
    void OnEnable()
    {
        _instance = this;
    }

    void Start()
    {
        _cgm = GameManager.Instance() as CarGameManager;
    }

    // Update is called once per frame
    void Update()
    {
        if (_cgm != null) {
            if (_updated) {
                // Only a new waypoint triggers the parent-cell lookup, and a new waypoint inside
                // the same cell reports nothing.
                if (_waypoint != _cgm.GetPlayerVehicleWaypoint()) {
                    _waypoint = _cgm.GetPlayerVehicleWaypoint();

                    // find cell
                    IWCell cell = _waypoint.GetComponentInParent<IWCell>();

                    if (cell != _cell) {
                        _cell = cell;

                        if (!cell.IsLoading)
                            IWManager.Instance.UpdatePlayerCell(cell, _waypoint);
                        else
                            _updated = false;
                    }
                }
            } 
            else if (_cell != null && !_cell.IsLoading) {
                // Deferred report: once the held cell finishes loading, it is reported with the
                // waypoint stored when it was entered.
                _updated = true;
                IWManager.Instance.UpdatePlayerCell(_cell, _waypoint);
            }
        }
    }
}
