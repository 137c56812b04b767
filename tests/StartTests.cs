/*
 * Each test checks plugin start-up. Every expected Harmony patch must be applied, and config
 * changes must rerun prefab setups for the crafting recipe and the fire list. Help must print only
 * the settings that matter in the current state.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

namespace ZenRecycle.Tests;

public class StartTests : Play
{
	[Fact]
	public void PluginLoadsAndEveryPatchApplies()
	{
		var patched = Harmony.GetAllPatchedMethods().ToList();
		foreach (var name in new[] { "Container.Awake", "Incinerator.OnIncinerate", "ItemDrop.Interact", "Fish.Interact",
			"ItemDrop.GetHoverText", "Fireplace.GetHoverText", "Fireplace.Interact" })
			Assert.Contains(patched, m => $"{m.DeclaringType.Name}.{m.Name}" == name);

		// The Incinerate coroutine's MoveNext sits on a nested type whose name starts with
		// <Incinerate>, and it must carry exactly one transpiler.
		var moveNext = patched.Single(m => m.DeclaringType.Name.StartsWith("<Incinerate>"));
		Assert.Single(Harmony.GetPatchInfo(moveNext).Transpilers);
	}

	[Fact]
	public void ConfigChangeRerunsPrefabSetups()
	{
		Assert.Contains("Iron x8, Copper x4 - $piece_incinerator_description", Do("recipe"));
		Assert.Contains("Wood x5, Resin x2 -", Do("set Recycle.Crafting Requirements=Wood:5, Resin:2", "recipe"));

		// Names match without regard to case, so HEARTH enables the hearth, while fire_pit_iron,
		// now off the list, loses its window.
		Do("set Trash.Destroy - In Fires=HEARTH, bonfire");
		Assert.Contains("opened on hearth", Do("open hearth", "close"));
		Assert.Contains("$msg_fireadding", Do("open fire_pit_iron"));
	}

	[Fact]
	public void HelpFollowsTheSettings()
	{
		var help = Do("help");
		Assert.Contains("Recycle Percent = 1", help);
		Assert.Contains("Items Required Per Use = Thunderstone:1", help);
		Assert.Contains("Destroy - In Fires = bonfire, fire_pit_iron", help);
		Assert.DoesNotContain("Destroy - On Ground", help);

		// A zero percent and an empty requirement drop their help lines, turning ground
		// destruction on adds its Require Drop line, and AdminOnly in fires hides the fire list
		// from a non-admin.
		Do("set Recycle.Recycle Percent=0", "set Recycle.Items Required Per Use=", "set Trash.Destroy - On Ground=true",
			"set Trash.Destruction Rule - In Fire=AdminOnly");
		help = Do("help");
		Assert.DoesNotContain("Recycle Percent =", help);
		Assert.DoesNotContain("Items Required Per Use =", help);
		Assert.Contains("Destroy - On Ground = True", help);
		Assert.Contains("Destroy - On Ground - Require Drop = True", help);
		Assert.DoesNotContain("Destroy - In Fires =", help);

		// AdminOnly on the ground hides the ground lines until god mode, which also brings back
		// the fire list.
		Do("set Trash.Destruction Rule - On Ground=AdminOnly");
		help = Do("help");
		Assert.DoesNotContain("Destroy - On Ground", help);
		help = Do("god on", "help");
		Assert.Contains("Destroy - On Ground = True", help);
		Assert.Contains("Destroy - In Fires =", help);
	}
}
