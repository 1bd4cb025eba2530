/*
 * Offsets a camera in y and z within its parent by the average of the last ten speed fractions
 * from a parent Drivetrain. Reset must run after Awake to find the Drivetrain and record the base
 * position.
 */
using UnityEngine;

public class CameraTopFollow : MonoBehaviour {

	public float MoveAmount;
	public float ZoomAmount;
	public float MaxSpeed = 10f;
	public float FOV = 60;

	private Transform _target;
	private Drivetrain _drivetrain;
	private Vector3 _pos;

	private Transform _transf;

	private float[] _smooth = new float[10];
	private int _idx = 0;

	void Awake()
	{
		_transf = transform;
	}

	void LateUpdate () {
		if (_drivetrain != null)
		{
			_idx = (_idx + 1)%_smooth.Length;
			// Lerp clamps the fraction: a velo of 5 with a MaxSpeed of 10 gives 0.5, and a velo of
			// 20 gives 1.
			_smooth[_idx] = Mathf.Lerp(0, 1, _drivetrain.velo/MaxSpeed);

			float speedFactor = 0;
			foreach (var s in _smooth)
			{
				speedFactor += s;
			}

			speedFactor /= _smooth.Length;
			var pos = _pos;
			pos.y += ZoomAmount * speedFactor;
			pos.z += MoveAmount * speedFactor;

			_transf.localPosition = pos;
		}
	}

	public void Reset()
	{
		_drivetrain = GetComponentInParent<Drivetrain>();
		if (_drivetrain != null)
		{
			_target = _drivetrain.transform;

			_pos = _transf.localPosition;
		}

		camera.fieldOfView = FOV;
	}
}
public class TrafficCarControl
{
	public float steerInput;
	public int gearInput;
	public float motorInput;
	public float brakeInput;
	public float brakeMax;
	public float steerMax;
}
