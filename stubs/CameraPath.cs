// Stand-in for the Camera Path animators (CameraPathAnimator and the older CameraPathBezierAnimator).
// Plain: the path is a straight move between a start and an end position held in fields, played over the duration.
using UnityEngine;

public abstract class CameraPathPlayer : MonoBehaviour
{
	public Transform animationObject;   // the transform moved; this object's own (its camera's) when null
	public Vector3 startPosition, endPosition;

	protected float _time;
	protected int _direction;           // +1 forward, -1 backward, 0 stopped

	protected abstract float Length { get; }

	protected void Run(float from, int direction)
	{
		_direction = direction;
		SetTime(from);
	}

	protected void SetTime(float t)
	{
		_time = Mathf.Clamp(t, 0, Length);
		float f = Length > 0 ? _time / Length : 1;
		Transform target = animationObject != null ? animationObject : transform;
		target.position = Vector3.Lerp(startPosition, endPosition, f);
	}

	void Update()
	{
		if (_direction == 0)
			return;
		SetTime(_time + _direction * Time.deltaTime);
		if (_time <= 0 || _time >= Length)
			_direction = 0;
	}
}

public class CameraPathAnimator : CameraPathPlayer
{
	public float animationTime = 2f;    // seconds for one pass

	public float animationDuration { get { return animationTime; } }

	protected override float Length { get { return animationTime; } }

	public void Seek(float value)
	{
		SetTime(value);
	}

	public void PlayForward()
	{
		Run(0, 1);
	}

	public void PlayReverse()
	{
		Run(animationTime, -1);
	}
}

public class CameraPathBezierAnimator : CameraPathPlayer
{
	public enum modes { once, reverse }

	public modes mode = modes.once;
	public float pathTime = 2f;         // seconds for one pass

	protected override float Length { get { return pathTime; } }

	// Plays the whole path from its start: forward for once, backward for reverse.
	public void Play()
	{
		if (mode == modes.reverse)
			Run(pathTime, -1);
		else
			Run(0, 1);
	}

	// Turns the playback round and plays on from where the camera is.
	public void Reverse()
	{
		Run(_time, _direction > 0 || (_direction == 0 && _time >= pathTime) ? -1 : 1);
	}
}
