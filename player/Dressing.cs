// The world's dressing: the assets the map places (text signs, street lights, a Christmas tree, effect triggers, a
// fence), the sign writer IWTextManager with its text camera, the material map CTSGameManager applies, and on the main
// camera its helpers: LODcam, the post effects with EffectController, the snow IWEffectManager switches and a
// SceneRecorder.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public static class Dressing
	{
		// Asset prefab ids as the map names them.
		const int Sign = 400, StreetLight = 401, XmasTree = 402, EffectTrigger = 403, FenceRow = 404;
		// Cull distances by layer: props (9) and pedestrians (10) go before the far clip plane.
		public const int Props = 9, Pedestrians = 10;

		public static void World(IWManager iw, CTSGameManager game)
		{
			List<GameObject> assets = new List<GameObject>(iw.Assets);
			Material metal = Make.Mat("Metal", "Diffuse");
			assets.AddRange(new[] { SignPrefab(), StreetLightPrefab(metal), TreePrefab(), TriggerPrefab(), FencePrefab() });
			iw.Assets = assets.ToArray();

			// The street lights' metal takes the world's shader while the world runs and gets its own back after.
			MaterialMap map = new MaterialMap();
			map.Target = metal;
			map.Source = Make.Mat("MetalWorld", "Mobile/Diffuse");
			map.Default = Make.Mat("MetalDefault", "Diffuse");
			map.Source.SetFloat("_Shininess", 0.1f);
			map.Default.SetFloat("_Shininess", 0.7f);
			game.MatMaps = new[] { map };

			TextManager();
			MainCamera(game.MainCamera.gameObject);
		}

		static GameObject Prefab(IWAsset asset, int id, IWAssetType type)
		{
			asset.PrefabId = id;
			asset.Type = type;
			return Engine.MakePrefab(asset.gameObject);
		}

		static readonly Vector3[] Quad = { Vector3.zero, Vector3.right, new Vector3(1f, 1f, 0f), Vector3.up };

		// The board's material has no texture of its own: each sign gets a copy that its text is drawn into.
		static GameObject SignPrefab()
		{
			IWText sign = Make.Add<IWText>("Sign", null);
			sign.BaseMaterial = Make.Mat("SignBoard", "Unlit/Texture");
			Make.Part(sign.gameObject, Quad, sign.BaseMaterial);
			return Prefab(sign, Sign, IWAssetType.IWText);
		}

		// Pole and arm share one material, so CombineChildren makes them one mesh; the arm's mesh is authored facing
		// away from the road and turned at load. The lamp is off until IWStreetLight sees the night.
		static GameObject StreetLightPrefab(Material metal)
		{
			IWStreetLight light = Make.Add<IWStreetLight>("StreetLight", null);
			light.gameObject.AddComponent<CombineChildren>();
			Make.Part(Make.Object("Pole", light.transform), new[] { Vector3.zero, new Vector3(0f, 6f, 0f) }, metal);
			GameObject arm = Make.Object("Arm", light.transform);
			arm.transform.localPosition = new Vector3(0f, 6f, 0f);
			Make.Part(arm, new[] { Vector3.zero, new Vector3(1.5f, 0f, 0.5f) }, metal);
			arm.AddComponent<RotatePivot180>();
			Make.Add<Light>("Lamp", arm.transform).enabled = false;
			return Prefab(light, StreetLight, IWAssetType.IWStreetLight);
		}

		static GameObject TreePrefab()
		{
			IWXmasTree tree = Make.Add<IWXmasTree>("XmasTree", null);
			tree.Mats = new[] { Make.Mat("LightsRed", "Self-Illumin/Diffuse"), Make.Mat("LightsGreen", "Self-Illumin/Diffuse"), Make.Mat("LightsBlue", "Self-Illumin/Diffuse") };
			tree.MaterialSlot = 1;
			tree.LightsRenderer = Make.Part(tree.gameObject, Quad, Make.Mat("Needles", "Diffuse"), tree.Mats[0]);
			return Prefab(tree, XmasTree, IWAssetType.IWXmasTree);
		}

		static GameObject TriggerPrefab()
		{
			IWEffectTrigger trigger = Make.Add<IWEffectTrigger>("EffectTrigger", null);
			trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			return Prefab(trigger, EffectTrigger, IWAssetType.IWEffect);
		}

		// Three panels; one breaks off when a truck hits it at more than a walking pace.
		static GameObject FencePrefab()
		{
			IWAsset row = Make.Add<IWAsset>("Fence", null);
			Material wood = Make.Mat("Wood", "Diffuse");
			for (int i = 0; i < 3; i++)
			{
				Fence panel = Make.Add<Fence>("FencePanel", row.transform);
				panel.transform.localPosition = new Vector3(2f * i, 0f, 0f);
				panel.MinImpactForce = 20000f;
				panel.gameObject.AddComponent<BoxCollider>();
				Make.Part(panel.gameObject, Quad, wood);
			}
			return Prefab(row, FenceRow, IWAssetType.IWGeneric);
		}

		// The camera IWTextManager renders sign texts with, by hand only, through CameraDeAlpha so the signs are opaque.
		static void TextManager()
		{
			IWTextManager tm = Make.Add<IWTextManager>("TextManager", null);
			tm.TextCamera = Make.Add<Camera>("TextCamera", tm.transform);
			tm.TextCamera.enabled = false;
			tm.TextCamera.gameObject.AddComponent<CameraDeAlpha>();
			tm.TextLabel = Make.Label("SignText", Make.Add<UIPanel>("SignPanel", tm.TextCamera.transform).transform, string.Empty);
		}

		static void MainCamera(GameObject cam)
		{
			LODcam lod = cam.AddComponent<LODcam>();
			lod.lodDistances[Props] = 150f;
			lod.lodDistances[Pedestrians] = 80f;

			EffectController ec = cam.AddComponent<EffectController>();
			ec.generate2dReflection = cam.AddComponent<Generate2DReflection>();
			ec.glowEffect = cam.AddComponent<GlowEffectThreshold>();
			ec.motionBlur = cam.AddComponent<MotionBlurEdge>();
			ec.colorCorrection = cam.AddComponent<ColorCorrectionEffect>();
			Effect<GrayscaleEffect>(cam, "Hidden/Grayscale Effect").textureRamp = new Texture2D(256, 1, TextureFormat.ARGB32, false) { name = "GrayscaleRamp" };
			Effect<SepiaToneEffect>(cam, "Hidden/Sepiatone Effect");
			Effect<TwirlEffect>(cam, "Hidden/Twirl Effect");
			Effect<VortexEffect>(cam, "Hidden/Vortex Effect");
			Effect<EdgeDetectEffect>(cam, "Hidden/Edge Detect Effect");

			GameObject snow = Make.Add<ParticleSystem>("Snow", cam.transform).gameObject;
			snow.AddComponent<ParticleVeloManager>();
			snow.SetActive(false);
			cam.AddComponent<IWEffectManager>().Effects = new[] { snow };

			SceneRecorder rec = cam.AddComponent<SceneRecorder>();
			rec.Objects = new[] { cam.transform };
			rec.enabled = false;
		}

		static T Effect<T>(GameObject cam, string shader) where T : ImageEffectBase
		{
			T effect = cam.AddComponent<T>();
			effect.shader = new Shader { name = shader };
			return effect;
		}
	}
}
