// Plays the game's part: loads the module that Modules/Follow/SubModule.xml names, then runs one
// frame a line of standard input ("keys K1 K2 ..." or "click NAME"), each ending in one tick.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;

namespace Example
{
	/// <summary>
	/// Reads the module's SubModule.xml, loads and starts that module, then turns each line of
	/// standard input into one frame: an optional key change or map click, followed by exactly one
	/// tick.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			// Only the first SubModule element is read, and DLLName and SubModuleClassType must
			// each carry a value attribute; if one is missing, a NullReferenceException ends the
			// program.
			var subModule = XDocument.Load("Modules/Follow/SubModule.xml").Descendants("SubModule").First();
			string dllName = subModule.Element("DLLName").Attribute("value").Value;
			string classType = subModule.Element("SubModuleClassType").Attribute("value").Value;
			// Assembly.Load takes an assembly name rather than a file, so the extension is
			// dropped: a value such as X.dll loads the assembly named X.
			var assembly = Assembly.Load(Path.GetFileNameWithoutExtension(dllName));
			// Passing true makes GetType throw when the class is not found, so it never returns
			// null; the cast then requires the class to derive from MBSubModuleBase.
			var module = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(classType, true));
			module.OnSubModuleLoad();

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				// RemoveEmptyEntries keeps repeated spaces from producing empty words; an empty
				// line gives no words, so that frame is only a tick.
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length > 0 && words[0] == "keys")
				{
					// A keys line replaces the whole held set, so "keys" alone releases every key;
					// held keys stay held through later lines until the next keys line.
					Input.HeldKeys.Clear();
					foreach (string name in words.Skip(1))
					{
						// Names must match the enum's case exactly; Enum.TryParse also accepts a
						// number string as a key value.
						if (Enum.TryParse(name, out InputKey key))
						{
							Input.HeldKeys.Add(key);
						}
						else
						{
							Console.WriteLine("Unknown key: " + name);
						}
					}
				}
				else if (words.Length > 1 && words[0] == "click")
				{
					new MapScreen().HandleLeftMouseButtonClick(new MobileParty(words[1]));
					var main = MobileParty.MainParty;
					Console.WriteLine(main.Name + ": " + main.Order + " " + main.Target.Name);
				}
				// Unknown commands and a click with no name still reach this line, so every input
				// line ticks once with zero elapsed time and sees the keys set above.
				module.OnApplicationTick(0f);
			}
		}
	}
}
