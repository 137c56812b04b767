/*
 * Declares the plugin's settings, each built by Define from a section, key, default, optional
 * value constraint and description. Recycle entries drive the incinerator: CraftingRequirements
 * replaces its build cost and ItemsRequiredPerUse gates each use. Trash entries drive burning
 * items in listed fire prefabs and destroying items on the ground. Prefab-level settings are
 * applied only inside the ConfigSync handlers registered in Plugin.
 */
using BepInEx.Configuration;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;
using static Zen.Lib.Config.Config;

namespace ZenRecycle;

internal static class Configs
{
	/// <summary>
	/// AcceptRange keeps the value between 0 and 1 as a fraction, so 0.5 means half. Plugin's help
	/// text lists this entry only when it is above 0.
	/// </summary>
	public static readonly ConfigEntry<float> RecyclePercent = Define(true,
		"Recycle",
		"Recycle Percent",
		1f,
		AcceptRange(0f, 1f),
		"Use the Obliterator/Deconstructor to salvage scraps from items.\r\n" +
		"Only a single ingredient will be recovered from each item in the machine. \r\n" +
		"The resource selected is chosen at random.\r\n" +
		"All levels of the item will be included in the total amount of the resource returned up to the max stack size.\r\n" +
		"[What percentage of that total should be returned? Default: 100%]");

	public static readonly ConfigEntry<StringList> MeltConversion = Define(true,
		"Recycle",
		"Melt Conversion",
		new StringList
		{
			"Tin:TinOre",
			"Copper:CopperOre",
			"Bronze:BronzeScrap",
			"Iron:IronScrap",
			"Silver:SilverOre",
			"BlackMetal:BlackMetalScrap",
			"FlametalNew:FlametalOreNew",
			"Flametal:FlametalOre",
			"Gold:GoldOre",
		},
		"Ingots are melted into ore/scrap automatically.\r\n" +
		"This is a map of items that are melted back into other items.\r\n" +
		"By default it's a conversion map of ingots back to ore.\r\n" +
		"It could map anything to anything, but it must be 1 item yields 1 ingredient.\r\n" +
		"Advanced Option:\r\n" +
		"Append %n to the end of a resource to force a yield % of that item diff than RecyclePercent\r\n" +
		"Divide multiple resources with | to have an even chance of selecting any one of those resources.\r\n" +
		"Example, this will give a 34% chance to convert bronze to TinOre, and a 67% chance to convert Bronze to CopperOre:\r\n" +
		"Bronze:TinOre%34|CopperOre%67");

	public static readonly ConfigEntry<StringList> NoRecycleItems = Define(true,
		"Recycle",
		"No Recycle - Items",
		StringList.Empty,
		"List of items which will never be recycled.\r\n" +
		"However, they will still be destroyed / obliterated.");

	public static readonly ConfigEntry<bool> NoRecycleSingleIngredientNoTeleport = Define(true,
		"Recycle",
		"No Recycle - Single Ingredient No Teleport",
		true,
		"Never recycle items that only have a single ingredient when that ingredient is not teleportable.\r\n" +
		"Single ingredient items can be abused to always get back the original ingredient and bypass portal restrictions.\r\n" +
		"Example: BronzeNails, IronNails");

	/// <summary>
	/// Parsed into a name-to-amount dictionary before each incinerator use. Every name must resolve
	/// to an item prefab and every amount must parse as an integer above 0; otherwise an error is
	/// logged and the use is blocked. An empty list lifts the requirement. With the default
	/// Thunderstone:1, a machine holding none shows a missing-requirement message.
	/// </summary>
	public static readonly ConfigEntry<StringList> ItemsRequiredPerUse = Define(true,
		"Recycle",
		"Items Required Per Use",
		new StringList { "Thunderstone:1" },
		"These items must be in the machine for each use.\r\n[Comma separated list of itemA:amount, itemB:amount, etc]\r\n[Vanilla: blank for none]");

	/// <summary>
	/// ToRequirements output overwrites the incinerator piece's resources in
	/// IncineratorPatch.InitPrefab, so this list fully replaces the build cost.
	/// </summary>
	public static readonly ConfigEntry<StringList> CraftingRequirements = Define(true,
		"Recycle",
		"Crafting Requirements",
		new StringList
		{
			"Iron:8",
			"Copper:4",
		},
		"Obliterator crafting requirements.\r\n[Thunderstone removed because one is consumed on each use instead via default configs]\r\n[Vanilla - Iron:8, Copper:4, Thunderstone:1]");

	/// <summary>
	/// Help text shows this and DestroyRequireDrop only when this is true, and not when the rule is
	/// AdminOnly and the player is outside god mode.
	/// </summary>
	public static readonly ConfigEntry<bool> DestroyAllowGround = Define(true,
		"Trash",
		"Destroy - On Ground",
		false,
		"You can smash trash items on the ground.\r\n[Disabled by default because progression is nice without it, burn in fire instead]");

	public static readonly ConfigEntry<bool> DestroyRequireDrop = Define(true,
		"Trash",
		"Destroy - On Ground - Require Drop",
		true,
		"You can only destroy items on the ground that you have dropped from your inventory.\r\n" +
		"If you leave the area the item will no longer be able to be destroyed until you pick it up and drop it again.\r\n" +
		"Safety feature to prevent accidental destruction of items that you didn't drop.");

	/// <summary>
	/// Matched against prefab names: each listed prefab with a Fireplace gets a burn inventory, and
	/// an empty list turns off the fire prompt and alt-interact.
	/// </summary>
	public static readonly ConfigEntry<StringList> DestroyAllowFires = Define(true,
		"Trash",
		"Destroy - In Fires",
		new StringList
		{
			"bonfire",
			"fire_pit_iron",
		},
		"You can burn trash in these fires.\r\n[Leave blank to disable this feature]\r\n[restart required for changes to take effect]");

	/// <summary>
	/// The descriptions interpolate these value names, so renaming a value also changes the text
	/// users see.
	/// </summary>
	public enum DestroyOptionGround
	{
		Everything,
		ProtectImportant,
		ProtectImportantAskOther,
		AskImportant,
		AskEverything,
		AdminOnly,
	}

	public static readonly ConfigEntry<DestroyOptionGround> DestroyRuleGround = Define(true,
		"Trash",
		"Destruction Rule - On Ground",
		DestroyOptionGround.ProtectImportantAskOther,
		"What are the rules for destroying items?\r\n" +
		$"{DestroyOptionGround.Everything}: Any item can be destroyed, no restrictions.\r\n" +
		$"{DestroyOptionGround.ProtectImportant}: Important items can not be destroyed (no-teleport, or equipable).\r\n" +
		$"{DestroyOptionGround.ProtectImportantAskOther}: Important items can not be destroyed, confirm for anything else.\r\n" +
		$"{DestroyOptionGround.AskImportant}: Ask before destroying important items.\r\n" +
		$"{DestroyOptionGround.AskEverything}: Any item can be destroyed, but confirmation is required for everything.\r\n" +
		$"{DestroyOptionGround.AdminOnly}: Only Admin can destroy items (Must be in God mode)\r\n" +
		$"[Admin can always override by being in God mode and holding LeftAlt]");

	public enum DestroyOptionFire
	{
		Everything,
		ProtectImportant,
		AdminOnly,
	}

	/// <summary>
	/// Fire code reacts only to AdminOnly, which hides the feature outside god mode, and
	/// ProtectImportant, which refuses important items in the burn inventory.
	/// </summary>
	public static readonly ConfigEntry<DestroyOptionFire> DestroyRuleFire = Define(true,
		"Trash",
		"Destruction Rule - In Fire",
		DestroyOptionFire.ProtectImportant,
		"What are the rules for destroying items?\r\n" +
		$"{DestroyOptionFire.Everything}: Any item can be destroyed, no restrictions.\r\n" +
		$"{DestroyOptionFire.ProtectImportant}: Important items can not be destroyed (no-teleport, or equipable).\r\n" +
		$"{DestroyOptionFire.AdminOnly}: Only Admin can destroy items (Must be in God mode)\r\n" +
		$"[Admin can always override by being in God mode and holding LeftAlt]");
}
