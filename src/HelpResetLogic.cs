/*
 * Publishes the instance that last ran Start through a static property, and records a GameObject
 * in CurColliObj once any collider enters its trigger.
 */
using UnityEngine;

public class HelpResetLogic : MonoBehaviour
{
    private static HelpResetLogic _instance;
	
    public static HelpResetLogic Instance
    {
        get { return _instance; }
    }
	
	private GameObject curColliderObj;
	public GameObject CurColliObj
	{
		get { return curColliderObj;}
	}
	
	// Use this for initialization
	void Start ()
	{
        _instance = this;
		curColliderObj = null;
	}
	
	void Update ()
	{
	}
	
	void OnTriggerEnter (Collider other)
	{	
		if(other != null)
		{
			// This stores this component's own object, not the entering collider's.
			curColliderObj = this.gameObject;
		}
	}
}
