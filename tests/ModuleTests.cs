/*
 * Drives the Follow module end to end under xunit, always through the same steps: a fresh
 * temporary folder becomes the current directory, Start writes Modules/Follow/config.json there,
 * resets the module's static state and loads it, and the test then holds keys, clicks a party
 * through MapScreen or ticks. Assertions read the output.log.txt that the module writes beside the
 * config, and the main party's order and target. The current directory, the held keys and the
 * module's static fields are shared by the whole process, so these tests depend on running one at
 * a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Follow;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace Tests
{
	// One class, so one collection: the module's static state is never shared by two tests at once.
	public class ModuleTests : IDisposable
	{
		/// <summary>
		/// xunit creates a new instance for each test, so each test gets its own folder.
		/// </summary>
		private readonly string home = Directory.CreateTempSubdirectory().FullName;
		private MBSubModuleBase module;

		public ModuleTests()
		{
			Directory.CreateDirectory(Path.Combine(home, "Modules/Follow"));
			// The helpers below use paths relative to this folder.
			Directory.SetCurrentDirectory(home);
		}

		public void Dispose()
		{
			// Deleting recursively also removes the config and the log left in the folder.
			Directory.Delete(home, true);
		}

		/// <summary>Loads the module as the game does at start, from a new config.json (null: none).</summary>
		private void Start(string config)
		{
			WriteConfig(config);
			// Clears Config's private static _instance by reflection, so the load reads the file
			// just written and not one cached by an earlier test; this depends on the field
			// keeping that name.
			typeof(Config).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// Nulls the static key lists so that values left by an earlier test cannot make an
			// assertion pass.
			ModuleMain.followKeys = ModuleMain.reloadKeys = null;
			Input.HeldKeys.Clear();
			module = new ModuleMain();
			module.OnSubModuleLoad();
		}

		private void WriteConfig(string config)
		{
			// File.Delete does nothing when the file is absent, so passing null leaves the folder
			// with no config.
			File.Delete("Modules/Follow/config.json");
			if (config != null)
			{
				File.WriteAllText("Modules/Follow/config.json", config);
			}
		}

		private static string[] LogLines()
		{
			// An empty array stands for no log file, as with logLevel none.
			return File.Exists("Modules/Follow/output.log.txt") ? File.ReadAllLines("Modules/Follow/output.log.txt") : new string[0];
		}

		private static void Hold(params InputKey[] keys)
		{
			Input.HeldKeys.Clear();
			Input.HeldKeys.UnionWith(keys);
		}

		/// <summary>Clicks a party on the map with these keys held; returns the main party's order.</summary>
		private static string Click(params InputKey[] held)
		{
			Hold(held);
			var looters = new MobileParty("Looters");
			new MapScreen().HandleLeftMouseButtonClick(looters);
			// Checks that the click still reached the clicked party, so the returned order kind is
			// the only thing that varies.
			Assert.Same(looters, MobileParty.MainParty.Target);
			return MobileParty.MainParty.Order;
		}

		[Fact]
		public void LoadWritesItsStepsToANewLog()
		{
			File.WriteAllText("Modules/Follow/output.log.txt", "old line\n");
			Start("{\"logLevel\": \"all\", \"keys\": {}}");
			// Keeps only the text after the first "]: ", which drops each line's leading prefix.
			var messages = LogLines().Select(line => line.Substring(line.IndexOf("]: ") + 3));
			// "old line" is absent from the result, so loading starts a new log and does not
			// append to the old one.
			Assert.Equal(new[] { "Initializing...", "Reading config...", "Injecting code...", "Done." }, messages);
		}

		[Fact]
		public void ClickWithFollowKeyHeldEscorts()
		{
			Start("{\"keys\": {\"follow\": [[\"F\"]]}}");
			Assert.Equal("escort", Click(InputKey.F));
			Assert.Equal("engage", Click());
			Assert.Equal("engage", Click(InputKey.LeftAlt));
		}

		[Fact]
		public void ReloadKeysReadTheConfigOncePerPress()
		{
			Start("{\"logLevel\": \"all\", \"keys\": {\"follow\": [[\"F\"]]}}");
			WriteConfig("{\"logLevel\": \"all\", \"keys\": {\"follow\": [[\"G\"]]}}");
			Hold(InputKey.LeftControl, InputKey.LeftShift, InputKey.R);
			module.OnApplicationTick(0f);
			module.OnApplicationTick(0f);
			// Two ticks with the combination held count as one press: the read at start plus one
			// reload make two.
			Assert.Equal(2, LogLines().Count(line => line.EndsWith("Reading config...")));
			Assert.Equal("escort", Click(InputKey.G));
			Assert.Equal("engage", Click(InputKey.F));

			// At this point only F is held, so this tick releases the reload combination and the
			// next press counts as new.
			module.OnApplicationTick(0f);
			Hold(InputKey.LeftControl, InputKey.LeftShift, InputKey.R);
			module.OnApplicationTick(0f);
			Assert.Equal(3, LogLines().Count(line => line.EndsWith("Reading config...")));
		}

		[Fact]
		public void BadKeysDropTheirCombinationAndEmptyEntriesFallBack()
		{
			// Bogus drops its whole combination, so LeftAlt alone must not escort, and a
			// reloadConfig entry with no valid combination falls back to the defaults.
			Start("{\"keys\": {\"follow\": [[\"Bogus\", \"LeftAlt\"], [\"F\"]], \"reloadConfig\": [[\"Bogus\"]]}}");
			Assert.Contains(LogLines(), line => line.EndsWith("ERROR: Invalid key: Bogus, Skipping combination."));
			Assert.Equal("escort", Click(InputKey.F));
			Assert.Equal("engage", Click(InputKey.LeftAlt));
			Assert.Same(ModuleMain.defaultReloadKeys, ModuleMain.reloadKeys);

			// With no keys entry at all, the default follow keys apply, and the next line shows
			// that LeftAlt is one of them.
			Start("{\"logLevel\": \"all\"}");
			Assert.Equal("escort", Click(InputKey.LeftAlt));
			Assert.Same(ModuleMain.defaultReloadKeys, ModuleMain.reloadKeys);
		}

		[Fact]
		public void MissingOrBrokenConfigGivesDefaultsAndKeepsItsError()
		{
			foreach (string config in new[] { null, "not json" })
			{
				Start(config);
				// One for the read at start, and one for each Log call of the load, which retries it.
				Assert.Equal(5, LogLines().Count(line => line.EndsWith("ERROR: Error when reading config file. File not found or Invalid format.")));
				Assert.Equal("escort", Click(InputKey.RightAlt));
			}
		}

		[Fact]
		public void LogLevelsFilterTheLog()
		{
			Start("{\"logLevel\": \"none\", \"keys\": {\"follow\": [[\"Bogus\"]]}}");
			// At logLevel none, nothing is written, not even the error for Bogus.
			Assert.Empty(LogLines());

			Start("{\"logLevel\": \"error\", \"keys\": {\"follow\": [[\"Bogus\"]]}}");
			Assert.NotEmpty(LogLines());
			Assert.All(LogLines(), line => Assert.Contains("] ERROR: ", line));
		}
	}
}
