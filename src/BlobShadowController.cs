/*
 * Each frame, keeps this object a fixed height above its parent, facing straight down and turned
 * with the parent's heading.
 */
using UnityEngine;

public class BlobShadowController : MonoBehaviour
{
	private Transform mTranform;

	void Start ()
	{
		mTranform = transform;
	}
	
	void Update ()
	{
		mTranform.position = mTranform.parent.position + Vector3.up * 8.246965f;
		mTranform.rotation = Quaternion.LookRotation(-Vector3.up, mTranform.parent.forward);
	}
}
