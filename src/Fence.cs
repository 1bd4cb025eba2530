/*
 * Turns the fence into a physics object when the other body's relative speed times its mass
 * exceeds MinImpactForce.
 */
using UnityEngine;

public class Fence : MonoBehaviour {
	public float MinImpactForce = 1f;
	public float MassOfFinalObject = 200f;
	private float force;
	private Rigidbody body;
	
	void OnCollisionEnter(Collision collision)
	{
		force = collision.relativeVelocity.magnitude * collision.gameObject.rigidbody.mass;
		if(force > MinImpactForce)
		{
			body = gameObject.AddComponent<Rigidbody>();
			body.mass = MassOfFinalObject;
			// Removing this component keeps later hits from adding another Rigidbody.
			Destroy(this);
		}
	}
}
