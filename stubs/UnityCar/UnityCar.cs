// Stand-in for the third-party vehicle physics (UnityCar). Plain: a speed model along the body's forward, no wheels or engine simulation.
using System;
using UnityEngine;

public abstract class CarController : MonoBehaviour
{
	const float TopSpeedAtRatio1 = 24f;   // m/s; a gear's top speed is this / |ratio|
	const float AccelPerRatio = 1f;       // m/s² per unit of |ratio| at full throttle
	const float BrakeDecel = 8f, HandbrakeDecel = 5f, RollDecel = 0.2f, AirDrag = 0.0015f;
	const float Wheelbase = 4f;           // m
	const float FuelPerSecond = 0.05f;    // litres at full throttle

	public float steerInput;
	protected Drivetrain drivetrain;
	protected bool _stopped;
	Axles _axles;
	Rigidbody _body;

	protected abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput,
		out float clutchInput, out bool startEngineInput, out int targetGear);

	protected virtual void Start()
	{
		drivetrain = GetComponent<Drivetrain>();
		_axles = GetComponent<Axles>();
		_body = rigidbody;
	}

	protected virtual void FixedUpdate()
	{
		float throttle, brake, steer, handbrake, clutch;
		bool startEngine;
		int targetGear;
		GetInput(out throttle, out brake, out steer, out handbrake, out clutch, out startEngine, out targetGear);
		steerInput = steer;
		Drivetrain dt = drivetrain;
		if (targetGear >= 0 && targetGear < dt.gearRatios.Length)
			dt.gear = targetGear;

		float step = Time.fixedDeltaTime;
		float ratio = dt.gearRatios[dt.gear];
		float v = Vector3.Dot(_body.velocity, transform.forward);
		float top = ratio == 0 ? 0 : TopSpeedAtRatio1 / Math.Abs(ratio);
		bool fuel = dt.Burn(throttle * FuelPerSecond * step);
		if (ratio != 0 && fuel && v * Math.Sign(ratio) < top)
			v += Math.Sign(ratio) * throttle * (1 - Mathf.Clamp01(clutch)) * Math.Abs(ratio) * AccelPerRatio * step;
		float slow = (brake * BrakeDecel + handbrake * HandbrakeDecel + RollDecel + AirDrag * v * v) * step;
		v = Math.Abs(v) <= slow ? 0 : v - Math.Sign(v) * slow;

		dt.burnClutch = ratio > 0 && dt.gear > dt.first && throttle > 0 && Math.Abs(v) < 0.3f * top;
		dt.velo = v;
		transform.Rotate(0, steer * _axles.frontAxle.maxSteeringAngle * v * step / Wheelbase, 0);
		_body.velocity = transform.forward * v;
	}
}

public class Drivetrain : MonoBehaviour
{
	public float[] gearRatios = { -3.5f, 0, 3.5f, 2.5f, 1.8f, 1.3f, 1.0f, 0.8f };
	public int gear = 2;                   // index into gearRatios: first gear of the default table
	public float velo;
	public bool burnClutch;
	public bool canStall;
	public FuelTank[] fuelTanks = new FuelTank[0];

	public int neutral { get { return Array.FindIndex(gearRatios, r => r == 0); } }
	public int first { get { return Array.FindIndex(gearRatios, r => r > 0); } }
	public int firstReverse { get { return Array.FindIndex(gearRatios, r => r < 0); } }

	// Takes litres from the tanks in order; true while there is fuel (always without tanks).
	internal bool Burn(float litres)
	{
		bool any = fuelTanks.Length == 0;
		foreach (FuelTank t in fuelTanks)
		{
			float take = Math.Min(litres, t.currentFuel);
			t.currentFuel -= take;
			litres -= take;
			any |= t.currentFuel > 0 || take > 0;
		}
		return any;
	}
}

public class FuelTank : MonoBehaviour
{
	public float tankCapacity = 100f;
	public float currentFuel = 100f;
}

[Serializable]
public class Axle
{
	public float maxSteeringAngle = 30f;
}

public class Axles : MonoBehaviour
{
	public Axle frontAxle = new Axle();
}

public class CarDynamics : MonoBehaviour { }

public class SoundController : MonoBehaviour { }
