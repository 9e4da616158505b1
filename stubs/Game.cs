// A plain stand-in for the parts of the game's assemblies that the module calls. The game itself
// can't be had here and is not rebuilt: the host (the example program, or the tests) plays its part.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TaleWorlds.Library
{
	public static class BasePath
	{
		/// <summary>The game's root folder: here, the folder the program is started from.</summary>
		public static string Name => "";
	}
}

namespace TaleWorlds.InputSystem
{
	public enum InputKey
	{
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
	}

	public static class Input
	{
		/// <summary>The keys held now; the host sets them.</summary>
		public static readonly HashSet<InputKey> HeldKeys = new HashSet<InputKey>();

		public static bool IsKeyDown(InputKey key)
		{
			return HeldKeys.Contains(key);
		}
	}
}

namespace TaleWorlds.MountAndBlade
{
	public abstract class MBSubModuleBase
	{
		protected internal virtual void OnSubModuleLoad()
		{
		}

		protected internal virtual void OnApplicationTick(float dt)
		{
		}
	}
}

namespace TaleWorlds.CampaignSystem
{
	public class MobileParty
	{
		public static readonly MobileParty MainParty = new MobileParty("Main party");
		public readonly string Name;
		/// <summary>The last order given: "engage" or "escort", with its target.</summary>
		public string Order;
		public MobileParty Target;

		public MobileParty(string name)
		{
			Name = name;
		}

		public void SetMoveEngageParty(MobileParty party)
		{
			Order = "engage";
			Target = party;
		}

		public void SetMoveEscortParty(MobileParty party)
		{
			Order = "escort";
			Target = party;
		}
	}
}

namespace SandBox.View.Map
{
	using TaleWorlds.CampaignSystem;

	public class MapScreen
	{
		/// <summary>A left click on a party on the map: the main party engages it.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void HandleLeftMouseButtonClick(MobileParty clicked)
		{
			MobileParty.MainParty.SetMoveEngageParty(clicked);
		}
	}
}
