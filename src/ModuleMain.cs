/*
 * Sets up the module when it loads: it clears the previous log, reads hotkey combinations from the
 * config and applies every Harmony patch in the assembly. On each application tick it polls the
 * reload hotkeys and, on a press, reloads the config and rebuilds the key lists. The static
 * followKeys list is shared with the map click patch. Logging appends to a file in the module
 * folder, filtered by the configured log level.
 */
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace Follow
{
	public class ModuleMain : MBSubModuleBase
	{
		public static readonly string MODULE_ID = "Follow";
		public static readonly string MODULE_HOME = BasePath.Name + "Modules/" + MODULE_ID + "/";
		private bool justReloaded = false;

		public static Dictionary<string, IList<IList<InputKey>>> keys;
		public static IList<IList<InputKey>> reloadKeys;
		public static IList<IList<InputKey>> followKeys;

		public static readonly List<IList<InputKey>> defaultReloadKeys = new List<IList<InputKey>>()
			{
				new List<InputKey>()
				{
					InputKey.LeftControl, InputKey.LeftShift, InputKey.R
				}
			};
		public static readonly List<IList<InputKey>> defaultFollowKeys = new List<IList<InputKey>>()
			{
				new List<InputKey>()
				{
					InputKey.LeftAlt
				},
				new List<InputKey>()
				{
					InputKey.RightAlt
				}
			};


		protected override void OnSubModuleLoad()
		{
			// Clean the old log up first, so that an error in reading the config stays in the new one;
			// read config before logging, because Log and Error check its log level.
			CleanUpLogFile();
			var config = Config.config;
			Log("Initializing...");
			ReadConfig(config);
			Log("Injecting code...");
			var harmony = new Harmony("example.mnb2.Follow");
			harmony.PatchAll();
			Log("Done.");
		}

		protected override void OnApplicationTick(float dt)
		{
			bool reloadIsPressed = CheckHotkeys(reloadKeys);

			// justReloaded makes a held combination reload only once, and it resets only after the
			// keys are released.
			if (reloadIsPressed && !justReloaded)
			{
				justReloaded = true;
				Config.ReloadConfig();
				ReadConfig(Config.config);
			}

			if (!reloadIsPressed && justReloaded)
			{
				justReloaded = false;
			}
		}

		/// <summary>
		/// Returns true if any one combination has all its keys held. A combination with no keys
		/// counts as held, and an empty list of combinations is never held.
		/// </summary>
		public static bool CheckHotkeys(IList<IList<InputKey>> hotkeys)
		{
			return hotkeys.Any(combination =>
			{
				return combination.All(key =>
				{
					return Input.IsKeyDown(key);
				});
			});
		}

		public static void ReadConfig(Config config)
		{
			Log("Reading config...");
			// A missing or unreadable config falls back to both default key sets without
			// rebuilding keys.
			if (config == null)
			{
				reloadKeys = defaultReloadKeys;
				followKeys = defaultFollowKeys;
				return;
			}
			ReadHotkeys(config);

			// A name that is absent, or whose combinations all failed to parse, keeps the default,
			// for example a follow entry whose only combination has an unknown key name.
			if (keys.TryGetValue("reloadConfig", out IList<IList<InputKey>> configuredReloadKeys) && configuredReloadKeys.Count > 0)
			{
				reloadKeys = configuredReloadKeys;
			}
			else
			{
				reloadKeys = defaultReloadKeys;
			}

			if (keys.TryGetValue("follow", out IList<IList<InputKey>> configuredFollowKeys) && configuredFollowKeys.Count > 0)
			{
				followKeys = configuredFollowKeys;
			}
			else
			{
				followKeys = defaultFollowKeys;
			}

		}

		public static void ReadHotkeys(Config config)
		{
			keys = new Dictionary<string, IList<IList<InputKey>>>();
			foreach (var hotkeyCombinations in config.keys ?? new Dictionary<string, IList<IList<string>>>())
			{
				var keyCombinations = new List<IList<InputKey>>();
				foreach (var hotkeyCombination in hotkeyCombinations.Value)
				{
					var keyCombination = new List<InputKey>();
					bool valid = true;
					// One unknown key name drops its whole combination, and other combinations
					// under the same name are kept.
					foreach (var hotkey in hotkeyCombination)
					{
						try
						{
							var key = (InputKey)Enum.Parse(typeof(InputKey), hotkey);
							keyCombination.Add(key);
						}
						catch (Exception)
						{
							Error("Invalid key: " + hotkey + ", Skipping combination.");
							valid = false;
							break;
						}
					}
					if (valid)
					{
						keyCombinations.Add(keyCombination);
					}
				}
				keys.Add(hotkeyCombinations.Key, keyCombinations);
			}
		}

		public static void CleanUpLogFile()
		{
			string outFilepath = MODULE_HOME + "output.log.txt";
			if (System.IO.File.Exists(outFilepath))
			{
				System.IO.File.Delete(outFilepath);
			}
		}

		public static void Log(string log)
		{
			// Plain messages are written only when the level is "all", compared
			// case-insensitively, and a missing config counts as "error".
			string logLevel = Config.config?.logLevel ?? "error";
			if (!logLevel.ToLower().Equals("all"))
			{
				return;
			}
			WriteLog("[" + DateTime.Now + "]: " + log);
		}

		public static void Error(string log)
		{
			// Errors are written at every level except "none".
			string logLevel = Config.config?.logLevel ?? "error";
			if (logLevel.ToLower().Equals("none"))
			{
				return;
			}
			WriteLog("[" + DateTime.Now + "] ERROR: " + log);
		}

		private static void WriteLog(string line)
		{
			// FileLog is shared through its static writer, so it is redirected to this module's file
			// and then restored.
			var origWriter = FileLog.LogWriter;
			// The writer appends, so messages accumulate until the next module load deletes the
			// file.
			FileLog.LogWriter = new System.IO.StreamWriter(MODULE_HOME + "output.log.txt", true);
			FileLog.Log(line);
			FileLog.LogWriter.Dispose();
			FileLog.LogWriter = origWriter;
		}
	}
}
