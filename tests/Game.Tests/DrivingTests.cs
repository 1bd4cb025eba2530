/*
 * Drives the truck in the world scene through the player's commands and checks what driving
 * changes: distance and fuel, gear changes under each gearbox, turn signals and horn, lights, the
 * HUD buttons, and the camera views. Each test opens a Play, either sets input mode and gearbox
 * through Drive or enters the world directly, sends commands, and reads the truck's components and
 * HUD widget colours. Touch input is fed by assigning Input.touches frame by frame between waits.
 * Every test rebuilds the game's state in a fresh Play, so the tests share nothing but the
 * helpers.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DrivingTests
	{
		/// <summary>
		/// Sets the local player's input mode and gearbox before WorldTests.World enters the world,
		/// so they are already in place when driving starts.
		/// </summary>
		static CTSGameManager Drive(Play p, InputMode input, GearboxType gearbox)
		{
			LocalPlayer local = LocalPlayer.Instance();
			local.RealGameplay = true;
			local.InputMode = input;
			local.Gearbox = gearbox;
			return WorldTests.World(p);
		}

		static Drivetrain Gears(CTSGameManager gm) { return gm.LocalVehicle.GetComponent<Drivetrain>(); }

		/// <summary>
		/// Reads the colour of the first UIWidget under the named object, which is how the HUD
		/// labels show their state in these tests.
		/// </summary>
		static Color Colour(string name) { return GameObject.Find(name).GetComponentInChildren<UIWidget>().color; }

		/// <summary>
		/// Every touch sits at height 360; only its x position, finger id and phase vary.
		/// </summary>
		static Touch Finger(int id, float x, TouchPhase phase) { return new Touch { fingerId = id, position = new Vector2(x, 360f), phase = phase }; }

		// A look swipe of a fifth of the screen across its middle (45 degrees) while a finger on the left edge, as on a
		// pedal, lifts.
		static void Swipe(Play p)
		{
			// Finger 0 moves from x 640 to 832, which is 192 pixels, while finger 1 ends one frame
			// in so that only the look finger is left to move.
			Input.touches = new[] { Finger(0, 640f, TouchPhase.Began), Finger(1, 100f, TouchPhase.Began) };
			p.Do("wait 0.04");
			Input.touches = new[] { Finger(0, 640f, TouchPhase.Stationary), Finger(1, 100f, TouchPhase.Ended) };
			p.Do("wait 0.04");
			Input.touches = new[] { Finger(0, 832f, TouchPhase.Moved) };
			p.Do("wait 0.04");
			Input.touches = new[] { Finger(0, 832f, TouchPhase.Stationary) };
			p.Do("wait 1");
			Input.touches = new[] { Finger(0, 832f, TouchPhase.Ended) };
			p.Do("wait 0.04");
			// Clearing the touches afterwards keeps later commands free of stale fingers.
			Input.touches = null;
		}

		/// <summary>
		/// The last row uses a pad: its throttle and steering come from joystick axes, and the
		/// final assert expects the on-screen input object to be absent.
		/// </summary>
		[Theory]
		[InlineData(InputMode.eTilt, null, "press Accel", "tilt 0.5")]
		[InlineData(InputMode.eButtons, null, "press Accel", "press SteerRight")]
		[InlineData(InputMode.eWheel, null, "press Accel", "touch Wheel 0 50|touch Wheel 50 0|touch Wheel 1 -50|touch Wheel -50 0")]
		[InlineData(InputMode.eTilt, "Pad", "axis ThrottleAxis 1", "axis SteeringAxis 1")]
		public void J23_EachInputDrivesTheTruckAndCountsDistanceAndFuel(InputMode input, string pad, string throttle, string steer)
		{
			using (Play p = new Play())
			{
				if (pad != null) Input.SetJoysticks(pad);
				CTSGameManager gm = Drive(p, input, GearboxType.eAutomatic);
				Transform truck = gm.LocalVehicle.transform;
				Vector3 start = truck.position;
				// Two seconds of throttle must cover 4 to 20 units; TravelDistance must match the
				// whole units moved to within 1.
				p.Do(throttle, "wait 2");
				float moved = Vector3.Distance(start, truck.position);
				Assert.InRange(moved, 4f, 20f);
				Assert.Equal((int)moved, gm.VIM.TravelDistance, 1f);
				Assert.True(gm.VIM.GetFuelLevel() < 100f);
				// Fuel starts at 100 here, so fuel consumed must equal 100 minus the remaining
				// level to 3 decimal places.
				Assert.Equal(100f - gm.VIM.GetFuelLevel(), gm.VIM.GetFuelConsumed(), 3);
				if (steer != null)
				{
					// The wheel row's steering is four touch commands joined by '|', which are
					// split and sent one by one.
					p.Do(steer.Split('|'));
					p.Do("wait 1");
					// eulerAngles.y lies in 0 to 360, so the check expects the heading to have
					// passed 200 degrees.
					Assert.True(truck.eulerAngles.y > 200f);
				}
				// Without a pad, at least one of the tilt, button or wheel input objects must
				// exist; with a pad, none may.
				Assert.Equal(pad == null, GameObject.Find("TiltInput") != null || GameObject.Find("ButtonInput") != null || GameObject.Find("WheelInput") != null);
			}
		}

		[Theory]
		[InlineData(GearboxType.eAutomatic, "wait 0", 4, null)]
		[InlineData(GearboxType.eSemiAutomatic, "click Drive", 4, "D3")]
		[InlineData(GearboxType.eClutch, "click Gear2", 3, "2")]
		public void J24_GearboxesChangeGearFromTheHud(GearboxType gearbox, string select, int gear, string shown)
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = Drive(p, InputMode.eTilt, gearbox);
				p.Do(select, "press Accel", "wait 3");
				Assert.Equal(gear, Gears(gm).gear);
				if (shown != null) Assert.Contains(shown, p.Screen);
				if (gearbox == GearboxType.eClutch) Assert.Equal(Color.green, Colour("Gear2"));
			}
		}

		[Fact]
		public void J25_TurnSignalBlinksLightsTheHudArrowAndCancelsAfterTheTurn()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = WorldTests.World(p);
				TurnSignals signals = gm.LocalVehicle.GetComponent<TurnSignals>();
				p.Do("click DirLeft");
				bool green = false, white = false;
				float peak = 0f;
				// Thirty samples 0.05 s apart cover 1.5 s, long enough to catch both the green and
				// the white phase of the blink and the brightest lamp intensity.
				for (int i = 0; i < 30; i++)
				{
					p.Do("wait 0.05");
					green |= Colour("DirLeft").Equals(Color.green);
					white |= Colour("DirLeft").Equals(Color.white);
					peak = Mathf.Max(peak, signals.DirLeftMat.GetFloat("_Intensity"));
				}
				Assert.True(green && white && signals.Left);
				Assert.True(peak >= 1f);
				// Tilting left and back to level counts as a finished turn, which must switch the
				// signal and its label off.
				p.Do("tilt -0.5", "wait 1", "tilt 0", "wait 1");
				Assert.False(signals.Left);
				Assert.Equal(Color.white, Colour("DirLeft"));
				// The second DirLeft click switches the signal off and the third switches it on
				// again while the truck is still tilted, so it must still be on half a second
				// later.
				p.Do("click DirLeft", "tilt -0.5", "wait 1", "click DirLeft", "click DirLeft", "wait 0.5");
				Assert.True(signals.Left);
				// The horn object is active only while the Horn button is held.
				p.Do("press Horn");
				Assert.True(gm.VIM.Horn.activeSelf);
				p.Do("release Horn");
				Assert.False(gm.VIM.Horn.activeSelf);
			}
		}

		[Fact]
		public void J26_ReverseLightsHeadlampsAndShadowFollowTheTruck()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = WorldTests.World(p);
				Material reverse = gm.LocalVehicle.GetComponent<ReverseLights>().ReverseMat;
				Assert.True(gm.VIM.Headlamps[0].activeSelf);
				// Holding the brake from standstill must engage the first reverse gear and give a
				// negative velocity.
				p.Do("press Brake", "wait 1");
				Assert.Equal(Gears(gm).firstReverse, Gears(gm).gear);
				Assert.True(gm.VIM.Velocity < 0f);
				Assert.True(reverse.GetFloat("_Intensity") >= 1f);
				p.Do("release Brake", "press Accel", "wait 1");
				Assert.True(reverse.GetFloat("_Intensity") <= 0f);
				Transform shadow = gm.LocalVehicle.GetComponentInChildren<BlobShadowController>().transform;
				// The blob shadow must share the truck's z position to 3 decimal places and stay
				// above a height of 8.
				Assert.Equal(gm.LocalVehicle.transform.position.z, shadow.position.z, 3);
				Assert.True(shadow.position.y > 8f);
			}
		}

		[Fact]
		public void J27_HudCyclesCameraTogglesHeadlightsAndCruiseAndShowsFunds()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = WorldTests.World(p);
				GameMenuHelper hud = GameMenuHelper.Instance;
				Assert.Contains("100", p.Screen);
				p.Do("click Camera");
				// After one click of the Camera button, the screen must show "1".
				Assert.Contains("1", p.Screen);
				p.Do("click Headlights");
				Assert.False(gm.VIM.Headlamps[0].activeSelf);
				Assert.Equal(Color.white, hud.Headlights.defaultColor);
				// Cruise is switched on after two seconds of throttle; its speed must then hold to
				// within 0.5 for two seconds with the pedal released.
				p.Do("press Accel", "wait 2", "click Cruise");
				float speed = gm.VIM.Velocity;
				p.Do("release Accel", "wait 2");
				Assert.Equal(Color.blue, hud.CruiseControl.defaultColor);
				Assert.Equal(speed, gm.VIM.Velocity, 0.5f);
				// Braking must switch cruise off, which turns its button back to white.
				p.Do("press Brake", "wait 0.5");
				Assert.Equal(Color.white, hud.CruiseControl.defaultColor);
			}
		}

		[Fact]
		public void J28_ChaseCabAndTopCamerasFollowAndStopUnderDialogs()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = WorldTests.World(p);
				Transform cam = gm.MainCamera.transform, truck = gm.LocalVehicle.transform;
				p.Do("press Accel", "wait 2");
				// The chase camera must stay 8 to 14 units from the truck and at a greater z than
				// the truck.
				Assert.InRange(Vector3.Distance(cam.position, truck.position), 8f, 14f);
				Assert.True(cam.position.z > truck.position.z);
				float look = cam.eulerAngles.y;
				Swipe(p);
				// Mathf.Repeat wraps the turn into 0 to 360, so crossing zero still counts: a
				// heading that goes from 350 to 35 gives Repeat(-315, 360) = 45.
				Assert.InRange(Mathf.Repeat(cam.eulerAngles.y - look, 360f), 35f, 55f);
				p.Do("click Camera");
				Assert.Equal(gm.VIM.CabinView.parent, cam.parent);
				// In the cab view the camera hangs under the cabin, so its local angle is what the
				// swipe turns.
				look = cam.localEulerAngles.y;
				Swipe(p);
				Assert.InRange(Mathf.Repeat(cam.localEulerAngles.y - look, 360f), 35f, 55f);
				p.Do("click Camera");
				Assert.Equal(gm.VIM.TopView, cam.parent);
				// While the GPS dialog is open the camera script is switched off, and cancelling
				// the dialog switches it back on.
				p.Do("click GPS");
				Assert.False(gm.VIM.CameraScript.enabled);
				p.Do("click GPSCancel");
				Assert.True(gm.VIM.CameraScript.enabled);
			}
		}

		[Fact]
		public void AutomaticShiftsDownWhenSlowingAndStaysStoppedUnderAHeldBrake()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = WorldTests.World(p);
				Drivetrain dt = Gears(gm);
				p.Do("press Accel", "wait 4");
				// After four seconds of throttle the automatic must be at least two gears above
				// first.
				Assert.True(dt.gear > dt.first + 1);
				p.Do("release Accel", "press Brake", "wait 3");
				// Braking to a stop must bring the gear back to first and leave the velocity at
				// exactly 0 while the brake is held.
				Assert.Equal(dt.first, dt.gear);
				Assert.Equal(0f, gm.VIM.Velocity);
				p.Do("release Brake", "press Accel", "wait 2");
				Assert.True(gm.VIM.Velocity > 0f);
			}
		}

		[Fact]
		public void SemiAutomaticReverseButtonReversesAndLightsItsLabel()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = Drive(p, InputMode.eButtons, GearboxType.eSemiAutomatic);
				// With Reverse chosen, the Accel pedal must drive the truck backwards.
				p.Do("click Reverse", "press Accel", "wait 1");
				Assert.Equal(Gears(gm).firstReverse, Gears(gm).gear);
				Assert.True(gm.VIM.Velocity < 0f);
				Assert.Equal(Color.green, Colour("Reverse"));
				Assert.Equal(Color.white, Colour("Drive"));
			}
		}

		[Fact]
		public void PullingAwayInAHighGearFlashesTheClutchWarning()
		{
			using (Play p = new Play())
			{
				Drive(p, InputMode.eTilt, GearboxType.eClutch);
				// The first 1.1 s of wait lets the warning start; the ten checks that follow, 0.1
				// s apart, look for any red frame on the Gear3 label.
				p.Do("click Gear3", "press Accel", "wait 1.1");
				bool red = false;
				for (int i = 0; i < 10; i++)
				{
					p.Do("wait 0.1");
					red |= Colour("Gear3").Equals(Color.red);
				}
				Assert.True(red);
			}
		}
	}
}
