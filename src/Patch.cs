/*
 * Rewrites the map screen's left-click handler so its first SetMoveEngageParty call goes to
 * SetPartyMove. While a follow hotkey is held, SetPartyMove makes the player escort the clicked
 * party instead of engaging it.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using SandBox.View.Map;
using TaleWorlds.InputSystem;
using TaleWorlds.CampaignSystem;

namespace Follow
{
	[HarmonyPatch(typeof(MapScreen), "HandleLeftMouseButtonClick")]
	public class Patch
	{
		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
		{
			var codes = new List<CodeInstruction>(instructions);
			
			var injectMethod = AccessTools.DeclaredMethod(typeof(Patch), "SetPartyMove");
			var targetMethod = AccessTools.DeclaredMethod(typeof(MobileParty), "SetMoveEngageParty");

			bool found = false;

			for (int i = 0; i < codes.Count; i++)
			{
				CodeInstruction ins = codes[i];
				if (!found && ins.opcode == OpCodes.Callvirt && ins.OperandIs(targetMethod))
				{
					// The replacement is static and takes the same stack values, instance then
					// target, so the callvirt can be swapped one for one.
					yield return new CodeInstruction(OpCodes.Call, injectMethod);
					found = true;
					continue;
				}
				yield return ins;
			}
		}

		private static void SetPartyMove(MobileParty player, MobileParty target)
		{
			if (ModuleMain.CheckHotkeys(ModuleMain.followKeys))
			{
				player.SetMoveEscortParty(target);
				return;
			}
			player.SetMoveEngageParty(target);
		}
	}
}
