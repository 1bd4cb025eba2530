/*
 * Scales a particle system's gravity, lifetime and emission rate with how fast the object moves.
 */
using UnityEngine;

public class ParticleVeloManager : MonoBehaviour {
	private Vector3 _pos;
	private float _prevSpd;
	private ParticleSystem _ps;
	private Transform _transf;

	#region Unity Methods

	private void FixedUpdate() {
		if (Time.deltaTime != 0) {
			Vector3 delta = _pos - _transf.position;
			float spd = delta.sqrMagnitude / Time.deltaTime;

			spd += _prevSpd;
			// spd is the squared step distance divided by delta time, averaged with the previous
			// value. Lerp clamps, so at 2.5 gravity is 0.85, lifetime 2 and rate 200, and at 5 or
			// more all reach their ends.
			spd /= 2f;

			_prevSpd = spd;

			_pos = _transf.position;

			_ps.gravityModifier = Mathf.Lerp(0.2f, 1.5f, spd / 5f);
			_ps.startLifetime = Mathf.Lerp(3f, 1f, spd / 5f);
			_ps.emissionRate = Mathf.Lerp(100f, 300f, spd / 5f);
		}
	}

	private void Start() {
		_transf = transform;
		_ps = particleSystem;
		_pos = _transf.position;
	}

	#endregion

}
