using UnityEngine;

public class LockItem : MonoBehaviour {
	public bool isLocked;

	// Use this for initialization
	void Start () {
	
	}
	public void SetLockItemInfo(bool isLock)
	{
		if (isLock) 
		{
			GetComponent<BoxCollider>().enabled = false;
			transform.Find("Lock").gameObject.SetActive(true);
		}
		else 
		{
			transform.Find("Lock").gameObject.SetActive(false);
			GetComponent<BoxCollider>().enabled = true;
		}
	}
	// Update is called once per frame
	void Update () {
	
	}
}
