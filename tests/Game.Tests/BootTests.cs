/*
 * Drives the game from a fresh start through Play scripts and checks the boot sequence. The intro
 * runs with a 30 fps target, then hands over to the level loader, which then opens the menu.
 * Escape on the intro quits without leaving it, and the loader shows a hint and its progress and
 * undoes a zeroed time scale.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BootTests
	{
		[Fact]
		public void J1_IntroEndsInTheLoaderWhichLoadsTheMenu()
		{
			using (Play p = new Play())
			{
				Assert.Equal("Intro", Engine.LoadedLevelName);
				Assert.Equal(30, Application.targetFrameRate);
				// The waits add up: the intro is still showing at 1 s and has given way to the
				// loader by 2.2 s, and the loader reaches the menu within one more second.
				p.Do("wait 1");
				Assert.Equal("Intro", Engine.LoadedLevelName);
				p.Do("wait 1.2");
				Assert.Equal("LevelLoader", Engine.LoadedLevelName);
				p.Do("wait 1");
				Assert.Equal("Menu", Engine.LoadedLevelName);
				Assert.False(Engine.Quit);
			}
		}

		[Fact]
		public void J1_EscapeOnTheIntroQuits()
		{
			using (Play p = new Play())
			{
				p.Do("key Escape");
				Assert.True(Engine.Quit);
				Assert.Equal("Intro", Engine.LoadedLevelName);
			}
		}

		[Fact]
		public void J2_LoaderShowsAHintAndProgressAndRestoresTimeScale()
		{
			using (Play p = new Play())
			{
				p.Do("wait 2.1");
				Assert.Equal("LevelLoader", Engine.LoadedLevelName);
				// The time scale is zeroed while the loader runs, and the loader must set it back
				// to 1 within 0.1 s. At that point it is still the loaded level and shows 0% and a
				// line starting "Hint: ".
				Time.timeScale = 0f;
				p.Do("wait 0.1");
				Assert.Equal(1f, Time.timeScale);
				Assert.Contains("Loading... 0%", p.Screen);
				Assert.Contains(p.Screen, s => s.StartsWith("Hint: "));
				Assert.Equal("LevelLoader", Engine.LoadedLevelName);
				p.Do("wait 0.6");
				Assert.Equal("Menu", Engine.LoadedLevelName);
			}
		}
	}
}
