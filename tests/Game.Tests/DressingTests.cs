/*
 * Checks the world's dressing once WorldTests.World has loaded it. This covers sign textures and
 * text, street lights, the Christmas tree's light cycle, the snow triggers, camera post-effects
 * and their built materials, effects gated by quality level, cull distances, the stats label and
 * breakable fences. Materials that the effect scripts keep in private fields are read by
 * reflection through Made.
 */
using System.Collections.Generic;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DressingTests
	{
		const string Truck = "Heavy Truck(Clone)";

		/// <summary>
		/// Looks for the private instance field on the script's own type first and then on each
		/// base type in turn, because DeclaredOnly sees one level only. The loop ends only when
		/// some type declares the field, and the value is cast to Material.
		/// </summary>
		static Material Made(object script, string field)
		{
			for (System.Type t = script.GetType(); ; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) return (Material)f.GetValue(script);
			}
		}

		[Fact]
		public void J32_SignsGetTheirTextLampsLightTheTreeCyclesAndTriggersSwitchTheSnow()
		{
			using (Play p = new Play())
			{
				WorldTests.World(p);
				Object[] signs = Object.FindObjectsOfType(typeof(IWText));
				// Each sign renders through its own first shared material with a 256-wide texture,
				// and the first two signs have different textures.
				foreach (IWText s in signs)
				{
					Assert.Same(s.Mat, s.renderer.sharedMaterials[0]);
					Assert.Equal(256, s.Mat.mainTexture.width);
				}
				Assert.NotSame(((IWText)signs[0]).Mat.mainTexture, ((IWText)signs[1]).Mat.mainTexture);
				IWText trier = (IWText)signs[1];
				IWTextManager tm = IWTextManager.Instance;
				// The text manager's label and camera hold what was last drawn for the Trier sign:
				// its text, font size 32 and the sign's back colour. The sign is also scaled to 2.
				Assert.Equal(new object[] { "Trier", 32, trier.BackColor }, new object[] { tm.TextLabel.text, tm.TextLabel.fontSize, tm.TextCamera.backgroundColor });
				Assert.Equal(Vector3.one * 2f, trier.transform.localScale);

				Assert.True(TrafficTests.Live<IWStreetLight>()[0].GetComponentInChildren<Light>().enabled);
				IWXmasTree tree = TrafficTests.Live<IWXmasTree>()[0];
				// The tree steps its lights through three materials, one per second. If slot 1
				// holds index 2 now, it holds index 0 after the wait, by (2 + 1) % 3.
				int lit = System.Array.IndexOf(tree.Mats, tree.LightsRenderer.sharedMaterials[1]);
				p.Do("wait 1");
				Assert.Same(tree.Mats[(lit + 1) % 3], tree.LightsRenderer.sharedMaterials[1]);

				// The truck entering the effect trigger does nothing; only EffectSensor switches
				// the snow. The first sensor entry brings the snow, and after 5 s of driving a
				// second entry removes it.
				p.Do("trigger EffectTrigger(Clone) " + Truck);
				Assert.Null(GameObject.Find("Snow"));
				p.Do("trigger EffectTrigger(Clone) EffectSensor");
				Assert.NotNull(GameObject.Find("Snow"));
				p.Do("press Accel", "wait 5", "trigger EffectTrigger(Clone) EffectSensor");
				Assert.Null(GameObject.Find("Snow"));
			}
		}

		[Fact]
		public void J45_PostEffectsSetTheirMaterialsEachFrameAndRebuildThemAfterBeingOff()
		{
			using (Play p = new Play())
			{
				WorldTests.World(p);
				GameObject cam = Camera.main.gameObject;
				// The effects build their materials with fixed settings; the twirl angle is stored
				// in radians.
				Assert.Equal(0.04f, Made(cam.GetComponent<EdgeDetectEffect>(), "m_Material").GetFloat("_Treshold"), 5);
				Assert.Equal(50f * Mathf.Deg2Rad, Made(cam.GetComponent<TwirlEffect>(), "m_Material").GetFloat("_Angle"), 5);
				Assert.Equal(0.4f, Made(cam.GetComponent<VortexEffect>(), "m_Material").GetFloat("_CenterRadius.z"));
				Assert.NotNull(Made(cam.GetComponent<SepiaToneEffect>(), "m_Material"));
				GrayscaleEffect gray = cam.GetComponent<GrayscaleEffect>();
				gray.rampOffset = 0.3f;
				p.Do("wait 0.1");
				// A changed rampOffset reaches the material within a frame.
				Material first = Made(gray, "m_Material");
				Assert.Equal(0.3f, first.GetFloat("_RampOffset"));
				gray.enabled = false;
				// Disabling destroys the built material. Unity's == on Object reports a destroyed
				// object as null, whereas Assert.Null would see the live reference. Re-enabling
				// builds a new material with the current offset.
				Assert.True(first == null);
				gray.enabled = true;
				p.Do("wait 0.1");
				Assert.Equal(0.3f, Made(gray, "m_Material").GetFloat("_RampOffset"));
			}
		}

		[Fact]
		public void HeavyEffectsRunOnlyFromQualityLevelThree()
		{
			using (Play p = new Play())
			{
				WorldTests.World(p);
				EffectController ec = Camera.main.GetComponent<EffectController>();
				// At the starting quality level the four heavy effects are off, and raising the
				// level to 3 turns them all on.
				Assert.False(ec.glowEffect.enabled || ec.motionBlur.enabled || ec.colorCorrection.enabled || ec.generate2dReflection.enabled);
				try
				{
					QualitySettings.SetQualityLevel(3, true);
					p.Do("wait 0.1");
					Assert.True(ec.glowEffect.enabled && ec.motionBlur.enabled && ec.colorCorrection.enabled && ec.generate2dReflection.enabled);
				}
				finally
				{
					// QualitySettings is static and outlives this Play, so level 1 is restored
					// even when an assertion fails.
					QualitySettings.SetQualityLevel(1, true);
				}
			}
		}

		[Fact]
		public void J46_TheCameraGetsItsCullDistancesAndTheTextCameraItsAlphaMaterial()
		{
			using (Play p = new Play())
			{
				WorldTests.World(p);
				// Objects on the Dressing.Props layer are culled beyond 150. CameraDeAlpha's
				// material uses Hidden/Alpha and is hidden and not saved.
				Assert.Equal(150f, Camera.main.layerCullDistances[Dressing.Props]);
				Material alpha = Made(IWTextManager.Instance.TextCamera.GetComponent<CameraDeAlpha>(), "mat");
				Assert.Equal("Hidden/Alpha", alpha.shader.name);
				Assert.Equal(HideFlags.HideAndDontSave, alpha.hideFlags);
			}
		}

		[Fact]
		public void J47_StatsShowTheVersionAndWithShowFpsTheFrameRate()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = WorldTests.World(p);
				p.Do("wait 4");
				// Without ShowFPS the label holds just the version and stays inactive. With it,
				// the screen shows three 30 fps readings, matching the 30 fps target set at boot.
				Assert.Equal("CTS v1.0", gm.PerfStats.StatsLabel.text);
				Assert.False(gm.PerfStats.StatsLabel.gameObject.activeSelf);
			}
			using (Play p = new Play())
			{
				CTSGlobals.ShowFPS = true;
				WorldTests.World(p);
				p.Do("wait 4");
				Assert.Contains("CTS v1.0\nFPS 30 | 30 | 30", p.Screen);
			}
		}

		[Fact]
		public void J49_AFencePanelBreaksOffOnceOnAHardHitAndTheSnowFollowsTheSpeed()
		{
			using (Play p = new Play())
			{
				WorldTests.World(p);
				// A hit given as 2 leaves all three fences standing. Two hits given as 3 remove
				// exactly one Fence, whose panel then lies loose as a single rigidbody of mass
				// 200.
				p.Do("collide FencePanel " + Truck + " 2");
				Assert.Equal(3, Object.FindObjectsOfType(typeof(Fence)).Length);
				p.Do("collide FencePanel " + Truck + " 3", "collide FencePanel " + Truck + " 3");
				Assert.Equal(2, Object.FindObjectsOfType(typeof(Fence)).Length);
				List<Rigidbody> broken = new List<Rigidbody>();
				foreach (Rigidbody r in Object.FindObjectsOfType(typeof(Rigidbody)))
					if (r.name == "FencePanel") broken.Add(r);
				Assert.Equal(200f, Assert.Single(broken).mass);

				// The snow starts at emission 100, lifetime 3 and gravity 0.2. After 3 s of
				// throttle, emission rises to between 120 and 300 and lifetime drops to between 1
				// and 2.8.
				p.Do("trigger EffectTrigger(Clone) EffectSensor");
				ParticleSystem snow = GameObject.Find("Snow").particleSystem;
				Assert.Equal(new[] { 100f, 3f, 0.2f }, new[] { snow.emissionRate, snow.startLifetime, snow.gravityModifier });
				p.Do("press Accel", "wait 3");
				Assert.InRange(snow.emissionRate, 120f, 300f);
				Assert.InRange(snow.startLifetime, 1f, 2.8f);
			}
		}
	}
}
