using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine;
using Zen.Lib;

namespace ZenRecycle;

[HarmonyPatch(typeof(Incinerator))]
internal static class IncineratorPatch
{
	// we target each prefab individually, so that we don't mess with similar components such as smelters, cauldrons, or other stuff
	private const string PrefabName = "incinerator";

	/// <summary>
	/// Only the exact incinerator prefab gets recycling; other incinerators keep vanilla destroy.
	/// </summary>
	private static bool IsValidPrefab(Incinerator incinerator)
		=> Utils.GetPrefabName(incinerator.name) == PrefabName;

	public static void InitPrefab()
	{
		var prefab = GlobalStatic.GetPrefab<Piece>(PrefabName);
		// This overwrites the vanilla cost every time configs sync.
		prefab.m_resources = Configs.CraftingRequirements.Value.ToRequirements();

		if (prefab.m_description.IsNullOrWhiteSpace())
			prefab.m_description = "$piece_incinerator_description";
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Container), nameof(Container.Awake))]
	private static void IncineratorContainer_Awake(Container __instance)
	{
		// consuming runes requires owner set
		if (__instance.m_piece)
			return;

		// but we can allow parent objects to provide the type of owner
		var incinerator = __instance.GetComponentInParent<Incinerator>();
		if (!incinerator)
			return;

		// The machine's inner container borrows the incinerator's Piece so the rune it consumes
		// has an owner.
		__instance.m_piece = incinerator.GetComponent<Piece>();
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(Incinerator), nameof(Incinerator.OnIncinerate))]
	private static bool Incinerator_OnIncinerate(Incinerator __instance, Humanoid user, ref bool __result)
	{
		// An empty list lets vanilla run with no extra cost.
		if (Configs.ItemsRequiredPerUse.Value.ToDictionary() is not { Count: > 0 } required)
		{
			Logging<Plugin>.Info("No required item per use defined in configs");
			return true;
		}

		// item:amount; returning false skips the original
		foreach (var pair in required)
		{
			if (!GlobalStatic.TryGetPrefab<ItemDrop>(pair.Key, out var item))
			{
				Logging<Plugin>.Error("Prefab not found for " + pair.Key);
				return false;
			}

			if (!int.TryParse(pair.Value, out var requiredAmount) || requiredAmount <= 0)
			{
				Logging<Plugin>.Error($"Invalid amount: {pair.Key} {requiredAmount}, must be > 0");
				return false;
			}

			var playerAmount = __instance.m_container.GetInventory().CountItems(item.GetName());
			if (playerAmount < requiredAmount)
			{
				Logging<Plugin>.Info($"Incorrect amount of {item.GetName()}, need: {requiredAmount}, have: {playerAmount}");
				var text = "$msg_missingrequirement " + item.GetName();
				if (requiredAmount > 1)
					text += $" x{requiredAmount}";
				user.Message(MessageHud.MessageType.Center, text);
				// Returning true marks the interact as handled, so only the missing-item message
				// is shown.
				__result = true;
				return false;
			}
		}

		Logging<Plugin>.Info("Correct amount of the required items are available");
		return true;
	}

	/// <summary>
	/// IL Code to replace vanilla behavior which destroys the contents of the "fuel" container with our own
	/// </summary>
	/// <param name="codes"></param>
	/// <returns></returns>
	[HarmonyTranspiler]
	[HarmonyPatch(nameof(Incinerator.Incinerate), MethodType.Enumerator)]
	private static IEnumerable<CodeInstruction> Incinerate_Transpile(IEnumerable<CodeInstruction> codes)
	{
		void IncineratorRemoveAllIntercept(Inventory inventory, Incinerator incinerator, List<ItemDrop> vanillaToAdd)
		{
			// decompiled code shows that it grabs user local inventory items to spawn a normal itemdrop
			// normal itemdrops no longer seem to be a thing in v0.199.0 as they seem to use special case logic on incinerate which would have to be replicated

			if (!IsValidPrefab(incinerator))
			{
				// vanilla behavior for other types of incinerators
				inventory.RemoveAll();
				return;
			}

			// Results are taken before clearing and then put back at their recorded grid
			// positions.
			var items = Recycle.Process(inventory);
			inventory.RemoveAll();

			// we can just put back the items into the same location which also retains their contents such as quality effect
			foreach (var item in items)
				inventory.AddItem(item, item.m_stack, item.m_gridPos.x, item.m_gridPos.y);

			// contents that can't be refined are converted to coal
			// so we just make sure it fits
			FitVanillaItems(inventory.GetEmptySlots(), vanillaToAdd);
		}

		return new CodeMatcher(codes)
			.MatchStartForward(
				// Replace: inventory.RemoveAll();
				new CodeMatch(OpCodes.Callvirt, AccessTools.Method(typeof(Inventory), nameof(Inventory.RemoveAll)))
			)
			.ThrowIfInvalid("Unable to match IL")
			.InsertAndAdvance( // match is at the instance we are calling RemoveAll from, which we don't need
				new(OpCodes.Ldloc_1),
				new(OpCodes.Ldloc_3)
			)
			.Set(OpCodes.Call, ((System.Action<Inventory, Incinerator, List<ItemDrop>>)IncineratorRemoveAllIntercept).Method)
			.InstructionEnumeration();
	}

	private static void FitVanillaItems(int emptySlots, List<ItemDrop> vanillaToAdd)
	{
		var tally = new Tally<ItemDrop>();
		foreach (var item in vanillaToAdd)
			tally[item] += item.m_itemData.m_stack;

		var slotsNeeded = 0;
		foreach (var item in tally.Keys)
			slotsNeeded += Mathf.CeilToInt((float)tally[item] / item.m_itemData.m_shared.m_maxStackSize);

		// there is a possibility that the auto-spawn item will be lost
		if (slotsNeeded > emptySlots)
		{
			Logging<Plugin>.Warning("No extra slots available, truncating coal");
			// When the vanilla drops do not fit, all of them are dropped, not just the overflow.
			vanillaToAdd.Clear();
		}
	}
}
