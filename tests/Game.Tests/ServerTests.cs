/*
 * Checks login, registration, company naming, server saves, rating and statistics against a game
 * server started on a free loopback port. xUnit builds a new ServerTests for each test, so each
 * test gets its own server with API_URL and API_OFFSET pointing at it, and Dispose clears both and
 * stops the server. Company is the first account the server holds; Again and PutAndChange build
 * the starts that later restarts of a Play depend on, since a restart keeps the same prefs folder
 * while a new Play registers as a new company.
 */
using System;
using Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs J17 to J21 against the game server stand-in, started for each test on a free loopback port; both sides take the
	// salt from API_OFFSET.
	public class ServerTests : IDisposable
	{
		readonly GameServer _server = GameServer.Start(0);

		public ServerTests()
		{
			Environment.SetEnvironmentVariable("API_URL", _server.Url);
			Environment.SetEnvironmentVariable("API_OFFSET", "salt");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("API_URL", null);
			Environment.SetEnvironmentVariable("API_OFFSET", null);
			_server.Dispose();
		}

		static LocalPlayer Local { get { return LocalPlayer.Instance(); } }
		Account Company { get { return _server.Accounts[0]; } }

		// Registers on the first start, lets the server's record change, and starts again.
		Play Again(Action<Account> change)
		{
			Play p = new Play();
			p.Do("wait 4");
			// The account is changed between the two starts so that only the second login sees the
			// change.
			change(Company);
			return p.Restart();
		}

		// Registers, names the company on the Company sheet (which puts the local save to the server), then turns the
		// music down.
		static Play PutAndChange()
		{
			Play p = new Play();
			p.Do("wait 4", "click Company", "wait 2.3", "set CompanyName Alpha", "click CompanySave", "wait 0.5",
				"click CompanyBack", "wait 2.3", "click Options", "wait 0.5", "set OptMusic 0.3", "click OptionsBack", "wait 0.5");
			return p;
		}

		[Fact]
		public void J17_FirstWelcomeRegistersAndLogsInWithFundsAndTokenFromTheServer()
		{
			using (Play p = Again(a => a.Funds = 750))
			{
				p.Do("wait 4");
				// The restart logs in to the existing account instead of registering again, and
				// takes its funds of 750 from the server.
				Assert.Single(_server.Accounts);
				Assert.Equal("Company 1", Local.ActiveProfile.Name);
				Assert.Equal(Company.UniqueId, Local.ActiveProfile.UniqueId);
				Assert.Equal(Company.Token, Local.Token);
				Assert.Contains("750", p.Screen);
				Assert.Contains("Connected to server!", p.Screen);
			}
		}

		[Fact]
		public void J17_WithNoServerTheLoginEndsInHttpErrorAndTheMenuGoesOn()
		{
			// With the server stopped before the first start, login fails yet the garage still
			// opens offline.
			_server.Dispose();
			using (Play p = new Play())
			{
				p.Do("wait 4");
				Assert.Contains(p.Screen, s => s.StartsWith("Connection to server failed!"));
				p.Do("click MessageOk", "wait 0.5");
				Assert.Contains("HTTP Error", p.Screen);
				Assert.False(Local.Online);
				p.Do("click Garage", "wait 2.3");
				Assert.Contains("Heavy Truck", p.Screen);
			}
		}

		[Fact]
		public void J18_AServerSaveWithAnotherKeyIsFetchedAndApplied()
		{
			using (Play p = PutAndChange())
			{
				// The server save records the music at 1; the restart fetches it and replaces the
				// local 0.3.
				Assert.Contains("\"MusicVolume\":1,", Company.Save);
				using (Play q = p.Restart())
				{
					q.Do("wait 4");
					Assert.Equal(1f, Local.MusicVolume);
					Assert.Equal(Company.SaveKey, Local.ActiveProfile.SaveKey);
					q.Do("wait 2");
					Assert.Contains("Server save game loaded!", q.Screen);
				}
			}
		}

		[Fact]
		public void AServerSaveWhoseSerialDoesNotCheckIsNotApplied()
		{
			using (Play p = PutAndChange())
			{
				// Changing one field after the save was made breaks its check, so the local 0.3
				// and unrated state stay.
				Company.Save = Company.Save.Replace("\"Rated\":0", "\"Rated\":1");
				using (Play q = p.Restart())
				{
					q.Do("wait 6");
					Assert.Equal(0.3f, Local.MusicVolume);
					Assert.False(Local.Rated);
					Assert.Contains("Unable to load server save game!", q.Screen);
				}
			}
		}

		[Fact]
		public void J19_CompanySheetRenamesShowsANameTakenAndSetsAPassword()
		{
			using (Play p = new Play())
			{
				p.Do("wait 4", "click Company", "wait 2.3", "set CompanyName Quick Cargo", "click CompanySave", "wait 0.5");
				Assert.Equal("Quick Cargo", Company.Name);
				Assert.Contains("Success!", p.Screen);
			}
			// A new Play uses a new folder and registers a second company, Accounts[1], whose
			// rename to the taken name is refused.
			using (Play p = new Play())
			{
				p.Do("wait 4", "click Company", "wait 2.3", "set CompanyName Quick Cargo", "click CompanySave", "wait 6");
				Assert.Contains("Sorry 'Quick Cargo' is taken!", p.Screen);
				Assert.Equal("Company 2", Local.ActiveProfile.Name);
				p.Do("set CompanyPassword pw", "click CompanySave", "wait 0.5");
				Assert.Equal("pw", _server.Accounts[1].Password);
				Assert.Equal("Company 2", _server.Accounts[1].Name);
			}
		}

		[Fact]
		public void AnotherDeviceLogsInWithThePasswordAndTakesTheServerSave()
		{
			using (Play p = PutAndChange())
				p.Do("click Company", "wait 2.3", "set CompanyPassword pw", "click CompanySave", "wait 0.5");
			using (Play p = new Play())
			{
				// A device in a new folder that asks for the passworded name "Alpha" is first
				// prompted for the password, then takes over the account and its save.
				p.Do("wait 4", "click Company", "wait 2.3", "set CompanyName Alpha", "click CompanySave", "wait 10");
				Assert.Contains("Enter password for profile!", p.Screen);
				p.Do("set CompanyName Alpha", "set CompanyPassword pw", "click CompanySave", "wait 0.5");
				Assert.Equal(Company.UniqueId, Local.ActiveProfile.UniqueId);
				Assert.Equal(0.3f, Local.MusicVolume);
			}
		}

		[Fact]
		public void ANameUnder3OrWithOtherCharactersIsRefusedBeforeSending()
		{
			using (Play p = new Play())
			{
				// "ab" is too short and "Bad~Name" has a character that is not allowed; neither is
				// sent, so both names stay "Company 1".
				p.Do("wait 4", "click Company", "wait 2.3", "set CompanyName ab", "click CompanySave", "set CompanyName Bad~Name", "click CompanySave");
				Assert.Contains(p.Screen, s => s.StartsWith("Illegal characters in company name: Bad~Name"));
				p.Do("click MessageOk", "wait 10");
				Assert.Contains("Profile name must be at least 3 characters!", p.Screen);
				Assert.Equal("Company 1", Company.Name);
				Assert.Equal("Company 1", Local.ActiveProfile.Name);
			}
		}

		[Fact]
		public void J20_RatingAfterFiveSessionsPlayedPaysOnce()
		{
			Play first = new Play();
			first.Do("wait 4");
			// Five full sessions, world and back, make the next start offer the rating.
			for (int i = 0; i < 5; i++)
				first.Do("click Start", "wait 0.5", "click ControlsNext", "wait 6", "click Exit", "wait 0.5", "click QuitYes", "wait 4");
			using (Play p = first.Restart())
			{
				p.Do("wait 4");
				Assert.Contains("Like the game? Please rate us and get $210 in game funds!", p.Screen);
				p.Do("click RateOk", "wait 0.5");
				// The rating pays 210 once: 100 + 210 = 310, and the server marks the account as
				// rated, so the prompt is gone after another restart.
				Assert.Equal(310, Local.Funds);
				Assert.True(Company.Rated);
				Assert.Contains("310", p.Screen);
				using (Play q = p.Restart())
				{
					q.Do("wait 4");
					Assert.True(Local.Rated);
					Assert.DoesNotContain(q.Screen, s => s.StartsWith("Like the game?"));
				}
			}
		}

		[Fact]
		public void ASecondRatingIsRefusedAndPaysNothing()
		{
			// The server already marks this account rated, so accepting the prompt pays nothing
			// and funds stay at 100.
			using (Play p = Again(a => { a.Jobs = 5; a.Rated = true; }))
			{
				p.Do("wait 4", "click RateOk", "wait 0.5");
				Assert.Equal(100, Local.Funds);
				Assert.True(Local.Rated);
			}
		}

		[Fact]
		public void J21_StatisticsOfADrivingSessionReachTheServerBatchByBatch()
		{
			using (Play p = new Play())
			{
				p.Do("wait 4");
				// A stats batch with distance 7 is queued before driving; the session's own batch,
				// for vehicle 3, reaches the server first and this one second, leaving the serial
				// at 2 and the local list empty.
				Local.ActiveProfile.AddStats().Distance = 7;
				p.Do("click Start", "wait 0.5", "click ControlsNext", "wait 6", "press Accel", "wait 5", "release Accel",
					"click Exit", "wait 0.5", "click QuitYes", "wait 2.5");
				Assert.StartsWith("{\"vid\":3,\"time\":", Assert.Single(Company.Stats));
				p.Do("wait 1");
				Assert.Equal(2, Company.StatSerial);
				Assert.Equal("{\"distance\":7}", Company.Stats[1]);
				Assert.Empty(Local.ActiveProfile.Stats);
			}
		}
	}
}
