// Stand-in for Locomotion from Unity's Mecanim locomotion sample. Plain: sets the animator's Speed and Direction without damping.
using UnityEngine;

public class Locomotion
{
	Animator _animator;

	public Locomotion(Animator animator)
	{
		_animator = animator;
	}

	public void Do(float speed, float direction)
	{
		_animator.SetFloat("Speed", speed);
		_animator.SetFloat("Direction", direction);
	}
}
