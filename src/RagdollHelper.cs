using UnityEngine;
using System.Collections.Generic;

public class RagdollHelper : MonoBehaviour {

	private enum RagdollState{
		animated,
		ragdolled,
		blendToAnim
	}

	public class BodyPart{
		public Transform transform; //body part
		public Vector3 storedPosition; // stored pos (for blending)
		public Quaternion storedRotation; // stored rotation (for blending)
	}

	public float RagdollToMecanimBlendTime = 0.5f; // blend duration from ragdoll to animation

	private List<BodyPart> _bodyParts = new List<BodyPart>(); // list with storage object for each body part
	private Animator _anim; // cached animator
	private GameObject _skeletonRoot = null; 
	private bool _initialized = false; // init flag

	private float _mecanimToGetUpTransitionTime = 0.05f; // transition time from mecanim to animations
	private RagdollState _state = RagdollState.animated;
	private float _ragdollingEndTime = -100; // time when ragdoll mode ended, initialized negative so no repositioning happens after start
	
	private Vector3 _ragdolledHipPosition, _ragdolledHeadPosition, _ragdolledFeetPosition; // stored positions for animation
	
	private Vector3 _impact;
	private float _impactEndTime = 0;
	private Rigidbody _impactTarget;

	#region main methods

	public void AddForce(Vector3 force, string bodyPart)
	{
		foreach(BodyPart bp in _bodyParts)
		{
			if(bp.transform.name == bodyPart)
			{
				_impactTarget = bp.transform.rigidbody;
				_impact = force;
				_impactEndTime = Time.time + 0.25f;
				break;
			}
		}
	}

	public void Initialize()
	{
		if (!_initialized) {
			setKinematic(true);

			//populate bodyparts list with the ragdoll bone transforms of the skeleton part. 
			foreach(Transform bone in GetComponentsInChildren(typeof(Transform)))
			{
				if(bone.tag == "Skeleton")
				{
					if(_skeletonRoot == null)
						_skeletonRoot = bone.gameObject;

					BodyPart bp = new BodyPart();
					bp.transform = bone;
					
					_bodyParts.Add(bp);
				}
			}

			UpdateColliders();
			
			_anim = this.GetComponent<Animator>();
			_initialized = true;
		}
	}

	private	void LateUpdate()
	{
		if (_initialized) {
			//make sure that we not trigger stand up animation when still transitioning from ragdoll
			_anim.SetBool("GetUpFromBelly", false);
			_anim.SetBool("GetUpFromBack", false);

			if(_state == RagdollState.blendToAnim)
			{
				//move the root so the animation starts from the ragdolled position
				if( Time.time <= _ragdollingEndTime + _mecanimToGetUpTransitionTime)
				{
					Vector3 animationGroundedPositionCorrection = _ragdolledHipPosition - _anim.GetBoneTransform(HumanBodyBones.Hips).position;
					Vector3 newPos = transform.position + animationGroundedPositionCorrection;
					
					RaycastHit[] hits = Physics.RaycastAll(new Ray(newPos, Vector3.down));
					newPos.y = float.MinValue;
					
					foreach(RaycastHit hit in hits)
					{
						//ignore own body part colliders
						if(!hit.transform.IsChildOf(transform))
						{
							newPos.y = Mathf.Max(newPos.y, hit.point.y);
						}
					}
					if(newPos.y == float.MinValue)
						newPos.y = 0;
					transform.position = newPos;
					
					Vector3 ragdolledDirection = _ragdolledHeadPosition - _ragdolledFeetPosition;
					ragdolledDirection.y = 0;
					
					Vector3 meanFeetPosition = 0.5f * (_anim.GetBoneTransform(HumanBodyBones.LeftFoot).position 
					                                   + _anim.GetBoneTransform(HumanBodyBones.RightFoot).position);
					
					Vector3 animatedDirection = _anim.GetBoneTransform(HumanBodyBones.Head).position - meanFeetPosition;
					animatedDirection.y = 0;
					
					Debug.Log("RD: " + ragdolledDirection.normalized.ToString() +", AD: " + animatedDirection.normalized);
					
					//try to compensate for the difference in rotation between the ragdolled direction and the animation direction
					transform.rotation *= Quaternion.FromToRotation(animatedDirection.normalized, ragdolledDirection.normalized);
				}
				
				{
					float blendAmount = 1.0f - (Time.time - _ragdollingEndTime - _mecanimToGetUpTransitionTime) / RagdollToMecanimBlendTime;
					blendAmount = Mathf.Clamp01(blendAmount);
					
					
					foreach(BodyPart bp in _bodyParts)
					{
						if(bp.transform != transform)
						{
							if(bp.transform == _anim.GetBoneTransform(HumanBodyBones.Hips))
							{
								bp.transform.position = Vector3.Lerp(bp.transform.position, bp.storedPosition, blendAmount);
							}
							bp.transform.rotation = Quaternion.Slerp(bp.transform.rotation
							                                         , bp.storedRotation, blendAmount);
						}
					}
					
					if(blendAmount == 0)
					{
						//blending is done, back to animated state
						_state = RagdollState.animated;
					}
				}
			}
		}
	}

	public void setKinematic(bool newValue) {
		foreach(Rigidbody rb in GetComponentsInChildren(typeof(Rigidbody)))
		{
			if(rb.tag == "Skeleton")
				rb.isKinematic = newValue;
		}
	}

	private void Start()
	{
		Initialize();
	}

	private void Update()
	{
		if (_initialized) {
			if(Time.time < _impactEndTime)
			{
				_impactTarget.AddForce(_impact, ForceMode.VelocityChange);
			}
		}
	}
	#endregion

	public Animator Animator
	{
		get
		{
			return _anim;
		}
	}

	public bool Ragdolled
	{
		get
		{
			return _state != RagdollState.animated;
		}
		set
		{
			if(value)
			{
				if(_state == RagdollState.animated)
				{
					setKinematic(false);
					_anim.enabled = false;
					_state = RagdollState.ragdolled;
				}
			}
			else
			{
				if(_state == RagdollState.ragdolled)
				{
					setKinematic(true);

					_ragdollingEndTime = Time.time;
					_anim.enabled = true;
					_state = RagdollState.animated;
				}
			}
		}
	}

	public GameObject SkeletonRoot
	{
		get
		{
			if(_skeletonRoot == null)
				Initialize();

			return _skeletonRoot;
		}
	}

	public void UpdateColliders()
	{
		// ignore collisions between this object's collider and its child colliders

		if (collider != null) {
			Collider[] myColliders = GetComponentsInChildren<Collider>();
			foreach (Collider thisMyCollider in myColliders) {
				if (thisMyCollider.enabled && thisMyCollider != this.collider) {
					Physics.IgnoreCollision (collider, thisMyCollider, true);
				}
			}
		}
	}
}
