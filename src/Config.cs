/*
 * Reads the module's settings from a JSON file in the module folder and keeps them in a static
 * cache. The config property loads that cache lazily, ReloadConfig replaces it, and a failed read
 * leaves null.
 */
using System.IO;
using Newtonsoft.Json;

namespace Follow
{
	public class Config
	{
		public static readonly string CONFIG_NAME = "config.json";
		public static Config config
		{
			get
			{
				// The _loading flag stops recursion: a failed load logs through ModuleMain.Error,
				// which reads this property again and gets null instead of loading.
				if (_instance == null && !_loading)
				{
					_loading = true;
					try
					{
						_instance = LoadConfig();
					}
					finally
					{
						_loading = false;
					}
				}
				return _instance;
			}

			private set
			{
				_instance = value;
			}
		}
		private static Config _instance = null;
		private static bool _loading = false;
		public string logLevel = "error";
		public System.Collections.Generic.Dictionary<string, System.Collections.Generic.IList<System.Collections.Generic.IList<string>>> keys;

		public static Config LoadConfig()
		{
			try
			{
				string path = ModuleMain.MODULE_HOME + CONFIG_NAME;
				using (StreamReader file = File.OpenText(path))
				{
					JsonSerializer serializer = new JsonSerializer();
					return (Config)serializer.Deserialize(file, typeof(Config));
				}
			}
			catch (System.Exception)
			{
				ModuleMain.Error("Error when reading config file. File not found or Invalid format.");
				return null;
			}
		}

		public static Config ReloadConfig()
		{
			return _instance = LoadConfig();
		}
	}
}
