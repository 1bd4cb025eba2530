/*
 * Drives an AI vehicle along a chain of waypoints by filling a control record that GetInput passes
 * on. Entering a waypoint's trigger advances _next and the look-ahead _forward, and moves this
 * vehicle's priority registration. FixedUpdate steers toward _next and lets CheckTrafficObstacles
 * handle stop flags, characters and priority waypoints. Otherwise it tracks the speed limit,
 * brakes for raycast hits, and breaks standstills between stopped vehicles with a forced crawl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Math = System.Math;

public class TrafficLogic : CarController {

    //Time to reach peak acceleration
    public float AccelerationTime = 8.0f;
    public float LightBrakeTime = 5.0f; //Time until light brake is applied
    public float StrongBrakeTime = 2.0f;
    public LayerMask Layer = -1;
    public Transform RaycastOrigin;
    public float HitDetectionOffset = 2.0f; //Distance keep towards hit object
    public float TravelDistance; //Distance that was traveled since vehicles spawn
    public int Priority; //x > 0: Highest Priority | x == 0: No Priority | x >= int.MaxValue: Random Priority
    public GameObject[] Suspendables;

    /// <summary>
    /// Raycast length, recomputed every physics step once a waypoint is set.
    /// </summary>
    private float TrafficCheckDistance = 25f;

    /// <summary>
    /// _next is the waypoint being driven to and _forward the one after it. Both are null until the
    /// first waypoint trigger.
    /// </summary>
    private TrafficWaypoint _next;
    private TrafficWaypoint _forward;
    /// <summary>
    /// Audio sources that Suspend silenced, so that Resume re-enables only those.
    /// </summary>
    private List<AudioSource> _audioState = new List<AudioSource>();
    private TrafficCarControl _control;
    private float _speed; //Vehicle speed
    private float _distance; //Distance vehicle to waypoint
    private float _totalDistance; //Distance waypoint1 to waypoin2
    private TrafficSpawn _spawn;
    private float _speedLimit; //Speed limit
    /// <summary>
    /// Set when a standstill is resolved by crawling forward. It is cleared only once neither
    /// raycast hits anything.
    /// </summary>
    private bool _forced_drive;
    private Transform _transf;
    /// <summary>
    /// Control values from the previous GetInput call, used to spot inputs rising from zero.
    /// </summary>
    private TrafficCarControl _lastControl;

    /// <summary>
    /// Returns true when the waypoint situation alone decides braking; FixedUpdate then skips speed
    /// tracking and raycasts. First, any vehicle registered on a priority waypoint ramps the brake
    /// in. Next, a Stop flag or characters at _next brake by time to impact. Otherwise the limit is
    /// halved when the single following waypoint has a stop or characters.
    /// </summary>
    private bool CheckTrafficObstacles() {
        //Adapt current speed to additional priorities
        if ( _next != null &&
             _next.AdditionalPriorities != null &&
             _next.AdditionalPriorities.Length > 0 ) {
            foreach ( TrafficWaypoint tw in _next.AdditionalPriorities ) {
                if ( tw.GetPriorityVehicleCount() > 0 ) {
                    StopVehicleTime( StrongBrakeTime );
                    return true;
                }
            }
        }

        //Adapt current speed to stop/character coordinates
        if ( _next.Stop ) {
            // Converts km/h to m/s. For example, 36 km/h with 20 m left gives 2 s, so
            // StopVehicleImpact sets the brake to 0.5.
            float tti = GetTimeToImpact( _speed / 3.6f, _distance ); //Time to impact
            StopVehicleImpact( tti );
            // Near standstill the brake is released. Within 0.7 m of the waypoint, the body's
            // velocities and both inputs are zeroed to hold the car there.
            if ( _speed < 1 )
                    _control.brakeInput = 0.0f;
            if ( _distance < 0.7f ) {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
                _control.motorInput = 0.0f;
                _control.brakeInput = 0.0f;
            }

            return true;
        } else if ( _next.Characters.Count > 0 ) {
            float tti = GetTimeToImpact( _speed / 3.6f, _distance ); //Time to impact
            StopVehicleImpact( tti );
            return true;
        } else {
            if ( _next.Destinations != null && _next.Destinations.Length == 1 ) {
                if ( _next.Destinations[ 0 ].Stop || _next.Destinations[ 0 ].Characters.Count > 0 ) {
                    _speedLimit = _next.SpeedLimit / 2.0f; //If collision is possible, slow down
                } else {
                    _speedLimit = _next.SpeedLimit; //Continue with current speed limit
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True when other is registered on any waypoint listed as an additional priority of this
    /// vehicle's _next, that is, a vehicle this one yields to.
    /// </summary>
    private bool Depends( TrafficLogic other ) {
        if ( _next != null && _next.AdditionalPriorities.Length > 0 ) {
            foreach ( TrafficWaypoint tw in _next.AdditionalPriorities ) {
                foreach ( TrafficLogic tl in tw.Vehicles ) {
                    if ( tl == other )
                        return true;
                }
            }
        }

        return false;
    }

    protected override void FixedUpdate() {
        if ( _next != null ) {
            // Speed is kept in km/h to one decimal. The check distance is two seconds of travel
            // clamped to 5–30 m, so 36 km/h gives 20 m.
            _speed = ( float )Math.Round( drivetrain.velo * 3.6, 1 );
            TrafficCheckDistance = Mathf.Clamp( _speed / 3.6f * 2f, 5f, 30f );

            //Raycast create orthogonal look vector
            Vector3 look = _transf.TransformDirection( Vector3.forward );

            //Calculate direction to waypoint
            Vector3 direction = _next.transform.position - RaycastOrigin.position;
            _distance = direction.magnitude;

            //Drive to the right direction
            float angle = SidedAngle( look, direction );
            //Threshold for little angles
            if ( Math.Abs( angle ) < 3 ) {
                _control.steerInput = 0;
            } else {
                // The angle is scaled by the front axle's maximum steering angle. With a 30 degree
                // maximum, a target 15 degrees to the left gives -0.5.
                _control.steerInput = Mathf.Lerp( 0, 1, Math.Abs( angle ) / _control.steerMax );
                _control.steerInput = angle > 0 ? _control.steerInput : -_control.steerInput;
                _control.steerInput = Mathf.Clamp( _control.steerInput, -1f, 1f );
            }

            if ( CheckTrafficObstacles() ) {
                base.FixedUpdate();
                return;
            }

            _control.gearInput = 1;

            UpdateSpeed();

            // Check for possible hit before
            Ray ray = new Ray( RaycastOrigin.position, look );
            RaycastHit hit = new RaycastHit();
            // The forward ray is tried first, and the ray toward the waypoint only when it misses,
            // so hit holds whichever one struck.
            if ( ( Physics.Raycast( ray, out hit, TrafficCheckDistance, Layer.value ) // Look ahead raycast
                    || Physics.Raycast( new Ray( RaycastOrigin.position, direction ), out hit, TrafficCheckDistance, Layer.value ) ) // Look to next point raycast
                    && !SSTools.IsParentTransform( hit.transform, _transf ) ) {
                // Resolved to the object carrying the rigidbody, so heading and velocity describe
                // the whole vehicle.
                GameObject hit_object = GetRigidbodyGameObject( hit.transform );
                float distanceToHitAndOffset = hit.distance - HitDetectionOffset;

                //====================================================================================================
                //0.5 seconds decision model: Mono speed assumption - Vehicles will maintain the current speed together
                // with the direction during the decision phase.
                if ( distanceToHitAndOffset < 1.5f ) {
                    _control.motorInput = 0;
                    _control.brakeInput = 1;
                } else if ( hit_object.rigidbody != null ) {
                    Vector3 dir_hit_object = hit_object.transform.TransformDirection( Vector3.forward );
                    bool sameDirection = Vector3.Angle( look, dir_hit_object ) < 90;
                    float ownSpeed = _speed / 3.6f; //Convert m/s
                    float otherSpeed = hit_object.rigidbody.velocity.magnitude;
                    Vector3 relativeVelocity = look * ownSpeed - otherSpeed * dir_hit_object;
                    float speed = relativeVelocity.magnitude;
                    // Same-direction traffic uses the closing speed: 10 m/s behind a 6 m/s car, 8
                    // m short of the gap, gives 2 s. Other headings use the relative velocity's
                    // magnitude.
                    float tti = GetTimeToImpact( sameDirection ? ownSpeed - otherSpeed : speed, distanceToHitAndOffset );

                    // The motor is capped from none at 0.4 s to full at 1.4 s, never raised above
                    // its current value. The brake runs from full at 0.5 s to none at 1.5 s, so 2
                    // s leaves the motor as is and the brake at 0.
                    _control.motorInput = Math.Min( Mathf.Lerp(0, 1, tti - 0.4f ), _control.motorInput );
                    _control.brakeInput = Mathf.Lerp(1, 0, tti - 0.5f );
                }

                if ( _speed < 2 ) {
                    _control.brakeInput = 0;
                    _control.motorInput = 0;
                }

                if ( _forced_drive ) {
                    _control.motorInput = 0.25f;
                    _control.brakeInput = 0;
                } else if ( drivetrain.velo < 0.1f ) { //Wait exactly one iteration
                    if ( hit_object.rigidbody != null ) {
                        if ( hit_object.rigidbody.velocity.sqrMagnitude < 0.1f ) {
                            TrafficLogic tl = hit_object.GetComponent<TrafficLogic>();
                            if ( tl != null ) {
                                if ( tl.Depends( this ) ) {
                                    _control.motorInput = 0.25f;
                                    _control.brakeInput = 0;
                                    _forced_drive = true;
                                } else if ( Priority > tl.Priority ) {
                                    _control.motorInput = 0.25f;
                                    _control.brakeInput = 0;
                                    _forced_drive = true;
                                } //Otherwise wait for its removal
                            }
                        }
                    }
                }
            } else {
                _forced_drive = false; //No obstacle ahead, turn forced drive off
            }

            // UpdateSpeed only adds or subtracts increments, so the clamp keeps both ramps within
            // [0, 1] across steps.
            _control.brakeInput = Mathf.Clamp01( _control.brakeInput );
            _control.motorInput = Mathf.Clamp01( _control.motorInput );
        }

        base.FixedUpdate();
    }

    /// <summary>
    /// Steering passes straight through and the current gear is kept. At or below 0.5 drivetrain
    /// velocity, a throttle or brake that has just risen from zero is held back for one call, both
    /// outputs becoming zero. The next call passes it on.
    /// </summary>
    protected override void GetInput( out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput,
                                      out float clutchInput, out bool startEngineInput, out int targetGear ) {
        handbrakeInput = 0;
        clutchInput = 0;
        targetGear = drivetrain.gear;
		startEngineInput = false;
		steerInput = _control.steerInput;

        if ( drivetrain.velo <= 0.5f ) {
            if ( _control.brakeInput > 0 && _lastControl.brakeInput == 0 ) {
                brakeInput = 0;
                throttleInput = 0;
            } else if ( _control.motorInput > 0 && _lastControl.motorInput == 0 ) {
                brakeInput = 0;
                throttleInput = 0;
            } else {
                throttleInput = _control.motorInput;
                brakeInput = _control.brakeInput;
            }
        } else {
            throttleInput = _control.motorInput;
            brakeInput = _control.brakeInput;
        }

        _lastControl.brakeInput = _control.brakeInput;
        _lastControl.motorInput = _control.motorInput;
	}

    /// <summary>
    /// Starting with tf itself, walks up the parents to the first transform with a rigidbody. If
    /// none has one, the root's object is returned.
    /// </summary>
    public static GameObject GetRigidbodyGameObject( Transform tf ) {
        Transform parent_tf = tf;
        while ( parent_tf.rigidbody == null && parent_tf.parent != null ) {
            parent_tf = parent_tf.transform.parent;
            if ( parent_tf.rigidbody!=null ) {
                return parent_tf.gameObject;
            }
        }
        return parent_tf.gameObject;
    }

    /// <summary>
    /// A non-positive speed means no closing motion and returns 10000, which drives every braking
    /// lerp to zero. A non-positive distance means the gap is already breached and returns 0, which
    /// gives full brake.
    /// </summary>
    private float GetTimeToImpact( float speed, float distance ) {
        if ( speed <= 0 ) {
            return 10000f; //Stopped
        }

        if ( distance <= 0 ) {
            return 0f; // Didn't pass hit detection
        }

        return distance / speed;
    }

    void OnDestroy() {
        if ( _next != null ) {
            _next.RemovePriorityVehicle( this );
        }

        if ( _spawn != null ) {
            _spawn.RemoveVehicle( gameObject );
        }
    }

    /// <summary>
    /// Only waypoints facing within 90 degrees of the car's heading count. The first one entered
    /// becomes _next and is passed at once in the same call. Each later entry into _next advances
    /// to _forward, or the following waypoint, and looks one further ahead. At the chain's end
    /// _next becomes null, which turns steering and speed control off.
    /// </summary>
    void OnTriggerEnter( Collider col ) {
        TrafficWaypoint tw = col.GetComponent<TrafficWaypoint>();
        if ( tw != null && Vector3.Angle( _transf.forward, tw.transform.forward )<90 ) {
            if ( _next == null ) {
                // The placeholder from Start is replaced once by a random value in [0,
                // Int32.MaxValue).
                if ( Priority == Int32.MaxValue ) {
                    Priority = UnityEngine.Random.Range( 0, Int32.MaxValue );
                }
                _next = tw;
            }

            if ( _next == tw ) {
                TrafficWaypoint nextWaypoint = _forward != null ? _forward : _next.GetNextWaypoint();

                if ( nextWaypoint != null ) {
                    _forward = nextWaypoint.GetNextWaypoint();
                    UpdateNextWaypoint( nextWaypoint );
                } else {
                    _next.RemovePriorityVehicle( this );
                    _next = nextWaypoint;
                }
            }
        }
    }

    /// <summary>
    /// Clearing both waypoints makes the next trigger entry act as a fresh start.
    /// </summary>
    public void Reset() {
        _next = null;
        _forward = null;
    }

    /// <summary>
    /// Reverses Suspend. The list of silenced sources is cleared afterwards for the next Suspend.
    /// </summary>
    public void Resume()
    {
        GetComponent<Drivetrain>().enabled = true;
        GetComponent<CarDynamics>().enabled = true;
        GetComponent<Axles>().enabled = true;
        GetComponent<SoundController>().enabled = true;
        foreach ( AudioSource source in _audioState ) {
            source.enabled = true;
        }
        _audioState.Clear();

        foreach ( GameObject go in Suspendables ) {
            go.SetActive( true );
        }

        enabled = true;
        rigidbody.isKinematic = false;
    }

    public void SetSpawn( TrafficSpawn ts ) {
        _spawn = ts;
    }

    /// <summary>
    /// Angle in degrees between the vectors flattened onto the horizontal plane, positive when vec2
    /// lies to the right of vec1. Cross(up, look) points right in Unity's left-handed axes.
    /// </summary>
    public static float SidedAngle( Vector3 vec1, Vector3 vec2 ) {
        Vector3 look = vec1;
        look.y = 0;

        Vector3 normal = Vector3.Cross( Vector3.up, look );

        Vector3 direction = vec2;
        direction.y = 0;

        float angle = Vector3.Angle( direction, look );
        float dir = Vector3.Dot( direction, normal ) > 0 ? 1 : -1;

        return dir * angle;
    }

    protected override void Start() {
        base.Start();
        _control = new TrafficCarControl();
        _lastControl = new TrafficCarControl();

        if ( RaycastOrigin == null )
            RaycastOrigin = transform;

        // The maximum value marks a priority not yet drawn; OnTriggerEnter replaces it.
        Priority = Int32.MaxValue;
        _control.steerMax = GetComponent<Axles>().frontAxle.maxSteeringAngle;

        _transf = transform;

        _stopped = true;
    }

    private void StopVehicleImpact( float tti ) {
        _control.gearInput = 0;
        _control.motorInput = 0;
        // The brake runs from full at 1 s to impact down to none at 3 s.
        _control.brakeInput = Mathf.Lerp( 1, 0, ( tti - 1 ) / 2 );
    }

    private void StopVehicleTime( float brakeTime ) {
        _control.gearInput = 0;
        _control.motorInput = 0;

        // Builds the brake each step from 0 to full over brakeTime, for example 2 s with
        // StrongBrakeTime.
        _control.brakeInput += Time.deltaTime / brakeTime;
        _control.brakeInput = Mathf.Clamp01( _control.brakeInput );
    }

    /// <summary>
    /// Makes the body kinematic, switches the driving and sound components off, disables and
    /// records playing sources, hides Suspendables and stops this component's updates.
    /// </summary>
    public void Suspend() {
        rigidbody.isKinematic = true;
        GetComponent<Drivetrain>().enabled = false;
        GetComponent<CarDynamics>().enabled = false;
        GetComponent<Axles>().enabled = false;
        GetComponent<SoundController>().enabled = false;
        foreach ( AudioSource source in GetComponentsInChildren<AudioSource>() ) {
            if ( source.isPlaying ) {
                _audioState.Add( source );
                source.enabled = false;
            }
        }

        foreach ( GameObject go in Suspendables ) {
            go.SetActive( false );
        }

        enabled = false;
    }

    /// <summary>
    /// Registration moves to the new waypoint before switching, so priority checks find this car
    /// where it is heading.
    /// </summary>
    private void UpdateNextWaypoint( TrafficWaypoint nextWaypoint ) {
        _next.RemovePriorityVehicle( this );
        nextWaypoint.AddPriorityVehicle( this );
        _next = nextWaypoint;

        // Adds the straight distance measured at the previous switch, from the car to the
        // then-next waypoint.
        TravelDistance += _totalDistance;
        Vector3 totalDirection = _next.transform.position - _transf.position;
        _totalDistance = totalDirection.magnitude;
        if ( _forward != null && _forward.SpeedLimit < _next.SpeedLimit ) {
            Vector3 directionForward = _forward.transform.position-_transf.position;
            float forwardSqrMagnitude = directionForward.sqrMagnitude;
            // When the next-but-one limit is lower and that waypoint is within a squared distance
            // of 50, the limit blends toward it. For example, next 50, forward 30 and squared
            // distance 25 give 40.
            if ( forwardSqrMagnitude < 50 ) { //<= 1/2 vehicle length
                _speedLimit = Mathf.Lerp( _forward.SpeedLimit, _next.SpeedLimit, forwardSqrMagnitude / 50.0f );
            } else {
                _speedLimit = _next.SpeedLimit;
            }
        } else {
            _speedLimit = _next.SpeedLimit;
        }
    }

    /// <summary>
    /// Below the limit, the motor builds over AccelerationTime and the brake releases. Above 1.2
    /// times the limit, for example 61 against 50, the motor is cut and the brake builds. In
    /// between, both decay over LightBrakeTime.
    /// </summary>
    private void UpdateSpeed() {
        if ( _speed < _speedLimit ) {
            _control.motorInput += Time.deltaTime / AccelerationTime;
            _control.brakeInput = 0;
        } else if ( _speed > _speedLimit * 1.2 ) {
            _control.motorInput = 0;
            _control.brakeInput += Time.deltaTime / StrongBrakeTime;
        } else {
            _control.brakeInput -= Time.deltaTime / LightBrakeTime;
            _control.motorInput -= Time.deltaTime / LightBrakeTime;
        }
    }

    public float Distance {
        get {
            return _distance;
        }
    }

    public float Speed {
        get {
            return _speed;
        }
    }
}
