// The scene registry: every scene the scripts load, by the name they load it with.
using UnityEngine;

namespace Player
{
	public static class Scenes
	{
		public static void Register()
		{
			Engine.RegisterScene("Intro", BootScenes.Intro);
			Engine.RegisterScene("LevelLoader", BootScenes.LevelLoader);
			Engine.RegisterScene("Menu", MenuScene.Build);
			Engine.RegisterScene("IW_World", WorldScene.Build);
			Engine.RegisterScene(WorldScene.TrafficLevel, WorldScene.Traffic);
		}
	}
}
