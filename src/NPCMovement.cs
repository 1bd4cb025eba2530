/// <summary>
/// Moves an NPC along chains of NPCMovementTarget waypoints using Animator root motion and a
/// CharacterController. SetTarget sets a target after a random delay, and the switch waits further
/// while a wave animation is playing. Update steers toward the target, moves on to one of the
/// target's successors, or settles at the final target and fires a one-shot finish callback. The
/// NPC is teleported onto the target if it stays stuck. With no target the NPC idles and may wave
/// when the main camera is near. SetDead switches between animator control and the RagdollHelper
/// ragdoll, cancelling pending timers on death.
/// </summary>
public class NPCMovement : UnityEngine.MonoBehaviour
{
	public bool Wave;

	public NPCMovementTarget Target;

	public float Speed = 2f;

	public float IdleWaveDistance = 30f;

	public float TurnSpeed = 180f;

	public UnityEngine.Material[] Skins;

	public UnityEngine.Material[] Clothes;

	public UnityEngine.Collider HitTrigger;

	protected UnityEngine.CharacterController _controller;

	protected UnityEngine.Animator _animator;

	protected NPCMovementTarget _target;

	private NPCMovementTarget _lasttarget;

	protected Locomotion _loco;

	private vp_Timer _startTimer;

	private vp_Timer _stuckTimer;

	private UnityEngine.Transform _rightHandIK;

	private UnityEngine.Transform _leftHandIK;

	protected UnityEngine.Transform _transf;

	private bool _waving;

	private vp_Timer _waveTimer;

	private SSTools.CallbackArg _finishCallback;

	private object _finishArg;

	private bool _setTargetWaited;

	protected bool _dead;

	protected RagdollHelper _rh;

	public UnityEngine.Animator Animator
	{
		get
		{
			if (_animator == null)
			{
				_animator = GetComponent<UnityEngine.Animator>();
			}
			return _animator;
		}
	}

	public NPCMovementTarget LastTarget
	{
		get
		{
			return _lasttarget;
		}
		set
		{
			_lasttarget = value;
		}
	}

	public UnityEngine.Transform LeftHandIK
	{
		get
		{
			return _leftHandIK;
		}
		set
		{
			_leftHandIK = value;
		}
	}

	public RagdollHelper RH
	{
		get
		{
			if (_rh == null)
			{
				_rh = GetComponent<RagdollHelper>();
			}
			return _rh;
		}
	}

	public UnityEngine.Transform RightHandIK
	{
		get
		{
			return _rightHandIK;
		}
		set
		{
			_rightHandIK = value;
		}
	}

	public UnityEngine.Transform Transf
	{
		get
		{
			return _transf;
		}
	}

	protected void _SetTarget(object args)
	{
		// Last step of the delayed SetTarget chain, also called from a timer: begins the target
		// and records it as LastTarget.
		_target = args as NPCMovementTarget;
		_target.Begin(this);
		_lasttarget = _target;
	}

	private void Awake()
	{
		_transf = transform;
	}

	/// <summary>
	/// Root motion moves the NPC only while it has an enabled CharacterController and a target, so
	/// an NPC without a target is not moved by its animation.
	/// </summary>
	public virtual bool CanAnimatorMove()
	{
		if (_controller == null)
		{
			return false;
		}
		if (!_controller.enabled)
		{
			return false;
		}
		if (_target == null)
		{
			return false;
		}
		return true;
	}

	protected void DoSetTarget(object arg)
	{
		NPCMovementTarget target = arg as NPCMovementTarget;
		UnityEngine.AnimatorStateInfo currentState = _animator.GetCurrentAnimatorStateInfo(0);
		UnityEngine.AnimatorTransitionInfo transition = _animator.GetAnimatorTransitionInfo(0);
		UnityEngine.AnimatorStateInfo nextState = _animator.GetNextAnimatorStateInfo(0);
		// While the animator is in, entering or leaving the Waving state, the switch is put off
		// and retried every 0.1 seconds; once any such wait has happened, the target is applied
		// 0.1 seconds later instead of at once.
		if (!currentState.IsName("Waving") && !nextState.IsName("Waving") && !transition.IsName("FromWavingToIdle") && !transition.IsName("FromIdleToWaving"))
		{
			if (_setTargetWaited)
			{
				_startTimer = vp_Timer.In(0.1f, new vp_Timer.ArgCallback(_SetTarget), target, 1, 0f);
			}
			else
			{
				_SetTarget(target);
			}
		}
		else
		{
			_setTargetWaited = true;
			_startTimer = vp_Timer.In(0.1f, new vp_Timer.ArgCallback(DoSetTarget), target, 1, 0f);
		}
	}

	/// <summary>
	/// Called from Start; calling it again reuses the controller and Locomotion, but begins an
	/// inspector-assigned Target again each time.
	/// </summary>
	public void Initialize()
	{
		if (_controller == null)
		{
			_controller = GetComponent<UnityEngine.CharacterController>();
		}
		if (_loco == null)
		{
			_loco = new Locomotion(Animator);
		}
		if (Target != null)
		{
			_target = Target;
			_target.Begin(this);
			_lasttarget = _target;
		}
		UnityEngine.SkinnedMeshRenderer meshRenderer = GetComponentInChildren<UnityEngine.SkinnedMeshRenderer>();
		UnityEngine.Material[] materials = meshRenderer.sharedMaterials;
		// In low-memory mode the prefab's own materials are kept.
		if (!CTSGlobals.IsLowMemory())
		{
			materials[0] = Skins[UnityEngine.Random.Range(0, Skins.Length)];
			materials[1] = Clothes[UnityEngine.Random.Range(0, Clothes.Length)];
			meshRenderer.sharedMaterials = materials;
		}
		_animator.speed = 1f;
		// Starting each NPC at a random normalized time between 0 and 2 puts NPCs out of step with
		// each other's animation.
		_animator.ForceStateNormalizedTime(UnityEngine.Random.Range(0f, 2f));
	}

	/// <summary>
	/// Pins each hand at full weight to its IK transform when one is set, and skips a hand whose
	/// transform is null.
	/// </summary>
	private void OnAnimatorIK(int layerIndex)
	{
		if (_rightHandIK != null)
		{
			_animator.SetIKPosition(UnityEngine.AvatarIKGoal.RightHand, _rightHandIK.position);
			_animator.SetIKPositionWeight(UnityEngine.AvatarIKGoal.RightHand, 1f);
			_animator.SetIKRotation(UnityEngine.AvatarIKGoal.RightHand, _rightHandIK.rotation);
			_animator.SetIKRotationWeight(UnityEngine.AvatarIKGoal.RightHand, 1f);
		}
		if (_leftHandIK != null)
		{
			_animator.SetIKPosition(UnityEngine.AvatarIKGoal.LeftHand, _leftHandIK.position);
			_animator.SetIKPositionWeight(UnityEngine.AvatarIKGoal.LeftHand, 1f);
			_animator.SetIKRotation(UnityEngine.AvatarIKGoal.LeftHand, _leftHandIK.rotation);
			_animator.SetIKRotationWeight(UnityEngine.AvatarIKGoal.LeftHand, 1f);
		}
	}

	protected virtual void OnAnimatorMove()
	{
		if (CanAnimatorMove() && UnityEngine.Time.deltaTime != 0f)
		{
			// Root displacement divided by frame time gives the per-second velocity that
			// SimpleMove takes; SimpleMove also applies gravity.
			_controller.SimpleMove(_animator.deltaPosition / UnityEngine.Time.deltaTime);
			_transf.rotation = _animator.rootRotation;
		}
	}

	private void OnDestroy()
	{
		if (_startTimer != null)
		{
			_startTimer.Cancel();
			_startTimer = null;
		}
	}

	public void SetAnimatorVariable(string name, bool value)
	{
		_animator.SetBool(name, value);
	}

	public virtual void SetDead(bool dead)
	{
		_dead = dead;
		// Death hands the body to the ragdoll: the skeleton moves to layer 14, colliders and the
		// animator are turned off, and the target is dropped so Update no longer steers.
		if (_dead)
		{
			NGUITools.SetLayer(RH.SkeletonRoot, 14);
			if (collider != null)
			{
				collider.enabled = false;
			}
			HitTrigger.enabled = false;
			RH.Ragdolled = true;
			RH.SkeletonRoot.SetActive(true);
			Animator.enabled = false;
			// Cancelled so neither a pending start nor the unstick timer can move the body after death.
			if (_startTimer != null)
			{
				_startTimer.Cancel();
				_startTimer = null;
			}
			if (_stuckTimer != null)
			{
				_stuckTimer.Cancel();
				_stuckTimer = null;
			}
			_target = null;
		}
		else
		{
			// Reviving restores layer 10 only if the body was ragdolled, and re-enables the main
			// collider only when a RagdollHelper exists.
			RagdollHelper ragdoll = RH;
			if (ragdoll != null)
			{
				if (ragdoll.Ragdolled)
				{
					ragdoll.Ragdolled = false;
					NGUITools.SetLayer(ragdoll.SkeletonRoot, 10);
				}
				collider.enabled = true;
			}
			HitTrigger.enabled = true;
			HitTrigger.transform.localPosition = UnityEngine.Vector3.zero;
			Animator.enabled = true;
		}
	}

	/// <summary>
	/// Each call cancels any pending start, so the most recent target wins; a real target is
	/// applied after a random delay of 0 to 1.25 seconds, while null clears the target at once.
	/// </summary>
	public void SetTarget(NPCMovementTarget target)
	{
		_setTargetWaited = false;
		if (_startTimer != null)
		{
			_startTimer.Cancel();
			_startTimer = null;
		}
		if (target != null)
		{
			_startTimer = vp_Timer.In(UnityEngine.Random.Range(0f, 1.25f), new vp_Timer.ArgCallback(DoSetTarget), target, 1, 0f);
		}
		else
		{
			_target = target;
		}
	}

	/// <summary>
	/// Stores the callback and argument before scheduling; they are used once, when the last target
	/// in the chain is reached.
	/// </summary>
	public void SetTarget(NPCMovementTarget target, SSTools.CallbackArg finishCallback, object arg)
	{
		_finishCallback = finishCallback;
		_finishArg = arg;
		SetTarget(target);
	}

	private void Start()
	{
		Initialize();
	}

	/// <summary>
	/// Also clears the public Wave flag, so idle waving stays off until Wave is set again, and
	/// crossfades to Idle over 0.1 seconds.
	/// </summary>
	public void StopWave()
	{
		if (_waveTimer != null)
		{
			_waveTimer.Cancel();
			_waveTimer = null;
		}
		_waving = false;
		Wave = false;
		_animator.SetBool("Wave", false);
		_animator.CrossFade("Idle", 0.1f, 0);
	}

	protected virtual void Update()
	{
		if (_target != null)
		{
			// Each frame handles one of three cases: the NPC is within MinDistance of its target,
			// it is still travelling toward it, or it has no target.
			UnityEngine.Vector3 toTarget = _target.transform.position - _transf.position;
			if (toTarget.sqrMagnitude < _target.MinDistance * _target.MinDistance)
			{
				// Reparenting happens on arrival, before any successor is chosen; after that the
				// NPC moves along with Parent.
				if (_target.ChangeParent && _transf.parent != _target.Parent)
				{
					_transf.parent = _target.Parent;
				}
				NPCMovementTarget nextTarget = _target.GetNextTarget(this);
				if (nextTarget != null)
				{
					// When there is a successor, the old target is finished before the new one is
					// begun.
					_target.Finish(this);
					_target = nextTarget;
					_target.Begin(this);
					_lasttarget = _target;
				}
				else
				{
					_loco.Do(0f, 0f);
					if (_target.SnapFinalTarget)
					{
						// SnapFinalTarget slides the NPC onto the point at 2 units per second, and
						// the NPC counts as in position once within about 0.32 units (squared
						// distance under 0.1).
						_transf.position = UnityEngine.Vector3.MoveTowards(_transf.position, _target.transform.position, UnityEngine.Time.deltaTime * 2f);
					}
					bool inPosition;
					if (_target.SnapFinalTarget)
					{
						UnityEngine.Vector3 offset = _transf.position - _target.transform.position;
						inPosition = offset.sqrMagnitude < 0.1f;
					}
					else
					{
						inPosition = true;
					}
					_transf.rotation = UnityEngine.Quaternion.RotateTowards(_transf.rotation, _target.transform.rotation, UnityEngine.Time.deltaTime * TurnSpeed);
					// Finishes only when within 2 degrees of the target's facing and in position,
					// then clears _target and the finish callback and fires that callback once.
					if (UnityEngine.Quaternion.Angle(_transf.rotation, _target.transform.rotation) < 2f && inPosition)
					{
						_target.Finish(this);
						_target = null;
						if (_finishCallback != null)
						{
							// The callback is cleared before it runs, so a callback that sets a
							// new target with its own callback keeps that new callback.
							SSTools.CallbackArg finished = _finishCallback;
							_finishCallback = null;
							finished(_finishArg);
						}
					}
				}
			}
			else
			{
				UnityEngine.Vector3 localDirection = UnityEngine.Quaternion.Inverse(_transf.rotation) * toTarget;
				float angle = UnityEngine.Mathf.Atan2(localDirection.x, localDirection.z) * 180f / 3.14159f;
				// Headings within 5 degrees are not corrected, and each frame's turn is capped at
				// TurnSpeed times frame time; with TurnSpeed 180 and a 0.02 second frame, a target
				// 30 degrees to the left gives a turn of -3.6 degrees, and a remaining angle
				// smaller than the cap is turned exactly.
				if (UnityEngine.Mathf.Abs(angle) > 5f)
				{
					float turn = UnityEngine.Time.deltaTime * TurnSpeed;
					if (UnityEngine.Mathf.Abs(angle) < turn)
					{
						turn = angle;
					}
					else if (angle < 0f)
					{
						turn = -turn;
					}
					_transf.Rotate(UnityEngine.Vector3.up, turn);
				}
				// Locomotion gets the walk speed and the full signed angle, even while the body is
				// still turning.
				_loco.Do(Speed, angle);
				// A speed below 0.2 starts a single 0.25 second timer that teleports the NPC onto
				// its target if the target is still set; getting back above that speed cancels the
				// timer.
				if (_controller.velocity.magnitude < 0.2f)
				{
					if (_stuckTimer == null)
					{
						_stuckTimer = vp_Timer.In(0.25f, new vp_Timer.Callback(() =>
						{
							if (_target != null)
							{
								_transf.position = _target.transform.position;
							}
							_stuckTimer = null;
						}), 1, 0f);
					}
				}
				else if (_stuckTimer != null)
				{
					_stuckTimer.Cancel();
					_stuckTimer = null;
				}
			}
		}
		else
		{
			if (_loco != null)
			{
				_loco.Do(0f, 0f);
			}
			// Idle waving needs Wave set, no wave in progress, no pending wave timer and the main
			// camera within IdleWaveDistance. The wave starts after 0.5 to 2 seconds, only if the
			// NPC is still without a target, and holds the Wave animator flag for 0.25 seconds.
			// Only StopWave clears _waveTimer, so no further wave is scheduled until StopWave
			// runs.
			if (Wave && !_waving && _waveTimer == null && UnityEngine.Camera.main != null)
			{
				UnityEngine.Vector3 toCamera = UnityEngine.Camera.main.transform.position - _transf.position;
				if (toCamera.sqrMagnitude <= IdleWaveDistance * IdleWaveDistance)
				{
					_waveTimer = vp_Timer.In(UnityEngine.Random.Range(0.5f, 2f), new vp_Timer.Callback(() =>
					{
						if (_target == null)
						{
							_waving = true;
							_animator.SetBool("Wave", true);
							vp_Timer.In(0.25f, new vp_Timer.Callback(() =>
							{
								_waving = false;
								_animator.SetBool("Wave", false);
							}), 1, 0f);
						}
					}), 1, 0f);
				}
			}
		}
	}
}
