using HarmonyLib;
using System.Linq;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenRecycle;

[HarmonyPatch]
internal static class DestroyInFire
{
	private static bool IsDestroyInFireEnabled => Configs.DestroyAllowFires.Value.Count > 0;
	/// <summary>
	/// AdminOnly still allows players who are in god mode.
	/// </summary>
	private static bool IsAllowedRule => Configs.DestroyRuleFire.Value != Configs.DestroyOptionFire.AdminOnly || Player.m_localPlayer.IsGodMode();

	private static bool IsValidFire(this Fireplace fire)
	{
		return fire && Configs.DestroyAllowFires.Value.Contains(fire.gameObject.GetPrefabName(), true);
	}

	public static void InitPrefabs()
	{
		// Existing components are removed first so that fires taken off the list lose the feature
		// when this reruns.
		foreach (var prefab in ZNetScene.instance.m_prefabs)
		{
			if (prefab.TryGetComponent<DestroyInFireInventory>(out var component))
				Object.Destroy(component);

			// Only prefabs that also have a Fireplace get the inventory, so a listed name that is
			// not a fire is skipped.
			if (Configs.DestroyAllowFires.Value.Contains(prefab.name, true) && prefab.GetComponent<Fireplace>())
				prefab.AddComponent<DestroyInFireInventory>();
		}
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Fireplace), nameof(Fireplace.GetHoverText))]
	private static void Fireplace_GetHoverText(Fireplace __instance, ref string __result)
	{
		// The alt hint only shows while the fire is burning, the same condition Interact checks.
		if (!IsDestroyInFireEnabled || !IsAllowedRule || !__instance.IsValidFire() || !__instance.IsBurning())
			return;

		__result = __result.InsertInteractAlt("$prop_eldersummoningbowl_use").Localize();
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(Fireplace), nameof(Fireplace.Interact))]
	private static bool Fireplace_Interact(Fireplace __instance, Humanoid user, bool hold, bool alt)
	{
		// Any check that fails, or a plain interact, leaves normal fuel handling untouched.
		if (!IsDestroyInFireEnabled || !IsAllowedRule || !__instance.IsValidFire() || !__instance.IsBurning() || !alt)
			return true;

		// don't open fuel tab when using feature: from here on the original is skipped
		if (hold)
			// ignore when interacting with hold, but handle for alt, to not mess up normal mechanics
			return false;

		// The inventory comes from the component added in InitPrefabs, so a listed fire that was
		// never set up logs a warning here.
		if (!VirtualInventory.TryRequestOpenFrom(__instance.gameObject))
			Logging<Plugin>.Warning("Unable to request open: " + __instance.name + " is the VirtualInventory missing?");
		return false;
	}
}
