/// <summary>
/// Drives an NPC that uses a NavMeshAgent to walk between random NPCAgentTarget destinations. It
/// waits a random delay before each trip, and on arrival it turns to face the destination's
/// rotation. Navigation starts only when StartNavigation or Resume starts the
/// NavigateNextDestination coroutine, and Update starts it again after each arrival. Root motion
/// from the Animator sets the agent's velocity, while Update passes the desired speed and heading
/// to Locomotion. Each agent registers with its current target, which lets a target limit how many
/// agents share it. Suspend and Resume switch the skeleton, animator, agent and this component off
/// and on together.
/// </summary>
public class NPCAgent : UnityEngine.MonoBehaviour
{
	public UnityEngine.Transform[] Destinations;

	public float DestinationDelayMin = 1f;

	public float DestinationDelayMax = 5f;

	private UnityEngine.Transform _currentDestination;

	private NPCAgentTarget _target;

	private UnityEngine.Transform _transf;

	private bool _waiting;

	private RagdollHelper _ragdoll;

	private UnityEngine.NavMeshAgent _agent;

	private UnityEngine.Animator _animator;

	private Locomotion _loco;

	private bool _initialized;

	private UnityEngine.GameObject _skeletonRoot;

	private bool _suspended;

	public UnityEngine.Animator Animator
	{
		get
		{
			return _animator;
		}
	}

	public NPCAgentTarget Target
	{
		get
		{
			return _target;
		}
	}

	private void Awake()
	{
		_transf = transform;
		_animator = GetComponent<UnityEngine.Animator>();
		_loco = new Locomotion(_animator);
		_agent = GetComponent<UnityEngine.NavMeshAgent>();
		_ragdoll = GetComponent<RagdollHelper>();
		// Only direct children are checked, and the first one tagged Skeleton is used; Suspend and
		// Resume show and hide that object.
		for (int i = 0; i < _transf.childCount; i++)
		{
			if (_transf.GetChild(i).tag == "Skeleton")
			{
				_skeletonRoot = _transf.GetChild(i).gameObject;
				break;
			}
		}
		NPCMovement movement = GetComponent<NPCMovement>();
		UnityEngine.SkinnedMeshRenderer meshRenderer = GetComponentInChildren<UnityEngine.SkinnedMeshRenderer>();
		// Slot 0 gets a random skin and slot 1 random clothes, both taken from the NPCMovement on
		// the same object; the edited array is assigned back to apply it.
		UnityEngine.Material[] materials = meshRenderer.sharedMaterials;
		materials[0] = movement.Skins[UnityEngine.Random.Range(0, movement.Skins.Length)];
		materials[1] = movement.Clothes[UnityEngine.Random.Range(0, movement.Clothes.Length)];
		meshRenderer.sharedMaterials = materials;
	}

	private System.Collections.IEnumerator DoWait()
	{
		yield return new UnityEngine.WaitForSeconds(1f);
		_waiting = false;
	}

	private NPCAgentTarget GetNextDestination()
	{
		if (Destinations.Length != 0)
		{
			int tries = 0;
			NPCAgentTarget destination = GetRandomDestination();
			if (destination == null)
			{
				return null;
			}
			// Makes up to 100 more random picks to find a target with room for another agent; if
			// every pick is full, null is returned and NavigateNextDestination tries again after
			// another delay.
			while (destination != null && !destination.IsAvailable() && tries < 100)
			{
				destination = GetRandomDestination();
				tries++;
			}
			if (tries < 100)
			{
				return destination;
			}
		}
		return null;
	}

	private NPCAgentTarget GetRandomDestination()
	{
		// A single destination with more than one child is treated as a group: one of its children
		// is picked, and that child must carry an NPCAgentTarget.
		if (Destinations.Length == 1 && Destinations[0].childCount > 1)
		{
			return Destinations[0].GetChild(UnityEngine.Random.Range(0, Destinations[0].childCount)).GetComponent<NPCAgentTarget>();
		}
		return Destinations[UnityEngine.Random.Range(0, Destinations.Length)].GetComponent<NPCAgentTarget>();
	}

	public void Initialize()
	{
		_initialized = true;
	}

	private bool IsMoving()
	{
		// Compares squared distances, so no square root is needed; with a stoppingDistance of 0.5,
		// the agent counts as moving until the target is within 0.5 units.
		return _target != null && (_target.transform.position - _transf.position).sqrMagnitude > _agent.stoppingDistance * _agent.stoppingDistance;
	}

	public bool IsWaiting()
	{
		return _waiting;
	}

	private System.Collections.IEnumerator NavigateNextDestination()
	{
		if (Destinations.Length != 0)
		{
			yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(DestinationDelayMin, DestinationDelayMax));
			NPCAgentTarget nextTarget = GetNextDestination();
			if (nextTarget == null)
			{
				StartCoroutine(NavigateNextDestination());
			}
			else
			{
				// Releases the slot on the previous target before claiming the new one, so each
				// target's count only includes agents actually heading there.
				if (_target != null)
				{
					_target.RemoveAgent(this);
				}
				_target = nextTarget;
				_target.AddAgent(this);
				_currentDestination = _target.transform;
				if (_agent.enabled)
				{
					_agent.SetDestination(_currentDestination.position);
				}
			}
		}
	}

	private void OnAnimatorMove()
	{
		// Skips near-zero frame times, where the division would produce huge values; otherwise the
		// root motion displacement per second becomes the agent's velocity.
		if (UnityEngine.Time.deltaTime > 0.0001f)
		{
			_agent.velocity = _animator.deltaPosition / UnityEngine.Time.deltaTime;
			transform.rotation = _animator.rootRotation;
		}
	}

	public void Resume()
	{
		_skeletonRoot.SetActive(true);
		// While ragdolled, only the skeleton is shown and the NPC stays suspended.
		if (!_ragdoll.Ragdolled)
		{
			_suspended = false;
			_animator.enabled = true;
			_agent.enabled = true;
			enabled = true;
			_agent.Resume();
			if (_currentDestination == null)
			{
				StartCoroutine(NavigateNextDestination());
			}
			else
			{
				_agent.SetDestination(_currentDestination.position);
			}
		}
	}

	private void Start()
	{
	}

	public void StartNavigation()
	{
		StartCoroutine(NavigateNextDestination());
	}

	public void Suspend()
	{
		_suspended = true;
		_skeletonRoot.SetActive(false);
		_animator.enabled = false;
		if (_agent.enabled)
		{
			_agent.Stop();
			_agent.enabled = false;
		}
		enabled = false;
	}

	private void Update()
	{
		if (!_initialized)
		{
			Initialize();
		}
		if (!_suspended && _animator != null)
		{
			if (_waiting)
			{
				_loco.Do(0f, 0f);
			}
			else if (IsMoving())
			{
				float speed = _agent.desiredVelocity.magnitude;
				UnityEngine.Vector3 localVelocity = UnityEngine.Quaternion.Inverse(_transf.rotation) * _agent.desiredVelocity;
				// Heading of the desired velocity relative to facing, in degrees: a local velocity
				// of (1,0,1) gives 45, and straight behind gives 180.
				float angle = UnityEngine.Mathf.Atan2(localVelocity.x, localVelocity.z) * 180f / 3.14159f;
				_loco.Do(speed, angle);
			}
			else
			{
				if (_currentDestination != null)
				{
					_agent.ResetPath();
					// On arrival the path is cleared and the NPC turns at 20 degrees per second
					// toward the destination's rotation; within 2 degrees, _currentDestination is
					// cleared so this runs only once, and the next trip is scheduled.
					_transf.rotation = UnityEngine.Quaternion.RotateTowards(_transf.rotation, _currentDestination.rotation, UnityEngine.Time.deltaTime * 20f);
					if (UnityEngine.Quaternion.Angle(_transf.rotation, _currentDestination.rotation) < 2f)
					{
						_currentDestination = null;
						StartCoroutine(NavigateNextDestination());
					}
				}
				_loco.Do(0f, 0f);
			}
		}
	}

	public void Wait()
	{
		// Calls made during a wait do not extend it; DoWait clears the flag after one second.
		if (!_waiting)
		{
			_waiting = true;
			StartCoroutine(DoWait());
		}
	}
}
