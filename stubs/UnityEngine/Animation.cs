// Stand-in for UnityEngine (Unity 4.x): Animator and NavMeshAgent. Plain: nothing animates or path-finds; the
// animator keeps its parameters and state name and its root moves forward at its "Speed" parameter, the agent keeps
// its destination, steers straight toward it and moves by its velocity.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AvatarIKGoal { LeftHand = 2, RightHand = 3 }

	public enum HumanBodyBones { Hips = 0, LeftFoot = 5, RightFoot = 6, Head = 10 }

	public struct AnimatorStateInfo
	{
		internal string name;
		public bool IsName(string name) => this.name == name;
	}

	public struct AnimatorTransitionInfo
	{
		public bool IsName(string name) => false;
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		string state;

		[SerializeField] Transform[] bones = new Transform[(int)HumanBodyBones.Head + 1];

		public float speed { get; set; } = 1f;
		public Vector3 deltaPosition { get; private set; }
		public Quaternion rootRotation { get => transform.rotation; set => transform.rotation = value; }

		public void SetBool(string name, bool value) { parameters[name] = value ? 1f : 0f; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { float v; parameters.TryGetValue(name, out v); return v; }

		public Transform GetBoneTransform(HumanBodyBones humanBoneId) => bones[(int)humanBoneId];

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }

		// Root motion: the step this frame's walk takes, handed to the scripts that apply it (OnAnimatorMove).
		void LateUpdate()
		{
			deltaPosition = transform.forward * (GetFloat("Speed") * Time.deltaTime);
			gameObject.SendMessage("OnAnimatorMove", SendMessageOptions.DontRequireReceiver);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { name = state };
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default(AnimatorStateInfo);
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default(AnimatorTransitionInfo);
		public void CrossFade(string stateName, float transitionDuration, int layer) { state = stateName; }
		public void ForceStateNormalizedTime(float normalizedTime) { }
	}

	public class NavMeshAgent : Behaviour
	{
		Vector3 destination;
		bool hasPath, stopped;

		[field: SerializeField] public float speed { get; set; } = 3.5f;
		[field: SerializeField] public float stoppingDistance { get; set; }
		public Vector3 velocity { get; set; }

		public bool SetDestination(Vector3 target)
		{
			destination = target;
			hasPath = true;
			return true;
		}

		public Vector3 desiredVelocity
		{
			get
			{
				Vector3 d = destination - transform.position;
				return hasPath && !stopped && d.magnitude > stoppingDistance ? d.normalized * speed : Vector3.zero;
			}
		}

		// Unity's agent moves its transform (updatePosition) and turns it the way it steers (updateRotation).
		void Update()
		{
			Vector3 d = desiredVelocity;
			if (d != Vector3.zero) transform.rotation = Quaternion.LookRotation(d);
			transform.position += velocity * Time.deltaTime;
		}

		public void Stop() { stopped = true; }
		public void Resume() { stopped = false; }
		public void ResetPath() { hasPath = false; }
	}
}
