/*
 * Checks three tools in the running world. The street light builds an arm mesh, merges it with the
 * pole into one mesh and takes the world's metal material, whose shader settings are put back when
 * the menu loads. A long-haul truck bought in the garage becomes the local vehicle. The camera's
 * SceneRecorder replays recorded positions by a 0 to 1 time fraction.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ToolsTests
	{
		static void Near(Vector3[] expected, Vector3[] actual)
		{
			Assert.Equal(expected.Length, actual.Length);
			// Unity's Vector3 == is an approximate comparison, so vertices only need to match
			// closely; a failure message shows the actual vertex.
			for (int i = 0; i < expected.Length; i++) Assert.True(expected[i] == actual[i], actual[i].ToString());
		}

		[Fact]
		public void J48_StreetLightTurnsItsArmAndCombinesItWithThePoleInTheWorldsMaterial()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = WorldTests.World(p);
				IWStreetLight light = (IWStreetLight)Object.FindObjectsOfType(typeof(IWStreetLight))[0];
				Transform arm = light.transform.Find("Arm");
				// The arm is a two-vertex mesh from the origin to (-1.5, 0, -0.5). The merged mesh
				// is the pole from 0 to 6 up, then the arm shifted to the pole's top.
				Near(new[] { Vector3.zero, new Vector3(-1.5f, 0f, -0.5f) }, arm.GetComponent<MeshFilter>().sharedMesh.vertices);
				Near(new[] { Vector3.zero, new Vector3(0f, 6f, 0f), new Vector3(0f, 6f, 0f), new Vector3(-1.5f, 6f, -0.5f) },
					light.GetComponent<MeshFilter>().sharedMesh.vertices);
				// Only the merged mesh on the light is drawn; the part renderers are switched off.
				Assert.False(arm.renderer.enabled || light.transform.Find("Pole").renderer.enabled);

				Material metal = gm.MatMaps[0].Target;
				Assert.Same(metal, light.renderer.sharedMaterials[0]);
				Assert.Equal("Mobile/Diffuse", metal.shader.name);
				Assert.Equal(0.1f, metal.GetFloat("_Shininess"));
				// The same Material object is checked after the level change, so the world's
				// shader and shininess changes are undone on that object itself.
				Application.LoadLevel("Menu");
				p.Do("wait 0.1");
				Assert.Equal("Diffuse", metal.shader.name);
				Assert.Equal(0.7f, metal.GetFloat("_Shininess"));
			}
		}

		[Fact]
		public void J48_TheWrappedLongHaulTruckIsHandedOnAtSpawnAndDriven()
		{
			using (Play p = new Play())
			{
				LocalPlayer local = LocalPlayer.Instance();
				local.Funds = 1500;
				local.Jobs = 3;
				// The truck is bought in the garage before the world loads, with funds and jobs
				// set beforehand.
				MenuTests.Menu(p).Do("click Garage", "wait 2.3", "click GarageVehicles", "wait 2.3", "click Long-haul Truck", "click VehiclesBuy");
				CTSGameManager gm = WorldTests.World(p);
				GameObject truck = gm.LocalVehicle;
				Assert.Equal("Long-haul Truck", truck.name);
				Assert.Null(truck.transform.parent);
				Assert.NotNull(truck.GetComponent<IWPlayer>());
				// Only one VehicleInputManager must exist, and it must be the manager's VIM.
				Assert.Same(gm.VIM, Assert.Single(Object.FindObjectsOfType(typeof(VehicleInputManager))));
				Assert.Equal(600f, truck.GetComponent<FuelTank>().tankCapacity);
				Assert.Null(GameObject.Find("LongHaulExtra").transform.parent);
				Vector3 start = truck.transform.position;
				p.Do("press Accel", "wait 2");
				// Two seconds of accelerating must move the truck between 4 and 20 metres.
				Assert.InRange(Vector3.Distance(start, truck.transform.position), 4f, 20f);
			}
		}

		[Fact]
		public void SceneRecorderReplaysTheCameraAlongWhatItRecorded()
		{
			using (Play p = new Play())
			{
				WorldTests.World(p);
				Transform cam = Camera.main.transform;
				SceneRecorder rec = cam.GetComponent<SceneRecorder>();
				Vector3 start = cam.position;
				rec.Record();
				p.Do("press Accel", "wait 2");
				rec.Stop();
				Vector3 end = cam.position;
				// Stop disables the recorder, so it no longer writes over what was recorded while
				// ShowTime replays.
				Assert.False(rec.enabled);
				rec.ShowTime(0f);
				Assert.Equal(start, cam.position);
				rec.ShowTime(0.5f);
				// Halfway through the replay, the camera must be at least half a unit inside both
				// ends along z. The range is written with the end below the start on z.
				Assert.InRange(cam.position.z, end.z + 0.5f, start.z - 0.5f);
				rec.ShowTime(1f);
				Assert.Equal(end.z, cam.position.z, 0);
			}
		}
	}
}
