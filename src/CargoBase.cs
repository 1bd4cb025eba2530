/*
 * Marks a cargo zone and tells the CTSGameManager when the player's vehicle is inside it. Trigger
 * enter and exit events from colliders under an IWPlayer keep a count. The static current points
 * at the zone that raised the enter notification. Setting CargoCenter to null, or setting Job to
 * null on the current zone, sends the leave notification and resets the count.
 */
using UnityEngine;

public class CargoBase : MonoBehaviour
{
    public Transform Anchor;
	
    private Job         _job;
    private IWCargoCenter _cargocenter;
    private Transform   _transf;
    private int         _count;
    private CTSGameManager _cgm;
    public static CargoBase current;
	
    public GameObject PlayerCar;
	
    public IWCargoCenter CargoCenter
    {
        get { return _cargocenter; }
        set {
            _cargocenter = value;
            if (value == null) {
                CGM.OnCargoTriggered(false);
                _count = 0;
            }
        }
    }
	
    /// <summary>
    /// Looked up on first use from GameManager.Instance(). It is null if that instance is not a
    /// CTSGameManager.
    /// </summary>
    public CTSGameManager CGM { get { if (_cgm == null) { _cgm = GameManager.Instance() as CTSGameManager; } return _cgm; }}

    void Start()
    {
        Debug.Log("HHHHIAI  :" + gameObject.name);
    }

    public virtual int BaseType()
    { return -1;}
    public virtual GameObject DetachCargo() 
    { return null;}
    public virtual bool IsVisibleCargo() 
    { return false;}
	
    public virtual Job Job {
        get { return _job; }
        set { 
            _job = value;
            if (value == null && current == this) {
                CGM.OnCargoTriggered(false);
                _count = 0;
            }
        }
    }
	
    public Transform Transf { get { if (_transf == null) { _transf = transform; } return _transf; }}

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponentInParent<IWPlayer>() != null) {
            PlayerCar = other.gameObject;
			
            // Notifies only for the first collider in, and only with a job set and the stored
            // Count preference at 0. For example, a vehicle with two colliders raises the count
            // from 0 to 2 but triggers once.
            if (_count == 0 && _job != null && PlayerPrefs.GetInt("Count", 0) == 0) {
                CGM.OnCargoTriggered(true);
                current = this;
            }
            _count++;
        }
    }
	
    void OnTriggerExit(Collider other)
    {
        // A collider that entered before the count was reset is not counted out.
        if (other.GetComponentInParent<IWPlayer>() != null && _count > 0) {
            _count--;
            // Sends the leave notification only when the last counted collider is out and a job is
            // still set.
            if (_count == 0 && _job != null) {
                CGM.OnCargoTriggered(false);
                current = null;
            }
        }
    }

    public virtual void Reset()
    {
        _count = 0;
    }
}
