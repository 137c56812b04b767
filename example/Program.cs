// The start: plays BepInEx's and the game's part for the plug-in, then reads commands, one a line,
// and prints what the game would show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Zen.Lib;
using Object = UnityEngine.Object;

namespace ZenRecycle.Example;

/// <summary>
/// Holds one world at a time in static fields. Start rebuilds it and Run carries out one command
/// against it, so each command sees what earlier commands changed.
/// </summary>
public static class World
{
	private static ZenMod s_plugin;
	private static Player s_player;
	private static Incinerator s_incinerator;
	/// <summary>
	/// Objects laid on the ground, oldest first. Picked-up objects stay in the list as destroyed
	/// objects, and Newest skips them.
	/// </summary>
	private static readonly List<GameObject> s_ground = new();

	/// <summary>
	/// Input ends when ReadLine returns null at end of input, which closes the loop.
	/// </summary>
	public static void Main()
	{
		Start();
		Console.WriteLine("World ready: set, god, alt, put, show, press, recipe, drop, spawn, fish, ward, smash, yes, no, hover, fuel, open, close, wait, help");
		while (Console.ReadLine() is { } line)
			Run(line);
	}

	/// <summary>Loads the plug-in once, as BepInEx does, then starts a new world with default settings.</summary>
	public static void Start()
	{
		// The plug-in is loaded only on the first Start. Adding the component runs its Awake,
		// which applies the Harmony patches and subscribes to config sync, so later Starts reuse
		// the same instance.
		if (s_plugin == null)
		{
			// This takes the first type in the ZenRecycle assembly that carries BepInPlugin. First
			// throws if there is none, and the cast throws if that type is not a ZenMod.
			var type = Assembly.Load("ZenRecycle").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
			s_plugin = (ZenMod)new GameObject("BepInEx_Manager").AddComponent(type);
		}

		// Only entries that differ from their default are reset. Each set raises SettingChanged,
		// so resetting a synced entry also fires ConfigSync.
		foreach (var entry in Zen.Lib.Config.Config.Entries.Where(e => !Equals(e.BoxedValue, e.DefaultValue)))
			entry.BoxedValue = entry.DefaultValue;
		// Held keys, wards and stacked popups from the previous world are cleared. The popups are
		// popped one at a time until none is visible.
		ZInput.m_held.Clear();
		PrivateArea.m_allAreas.Clear();
		while (UnifiedPopup.IsVisible())
			UnifiedPopup.Pop();
		s_ground.Clear();
		BuildWorld();
		// Harmony patched a postfix onto Game.Start that runs the plug-in's WorldStart and then
		// ConfigSync. That is why this call comes after BuildWorld, once the ObjectDB and scene
		// are in place.
		new GameObject("_GameMain").AddComponent<Game>().Start();
	}

	private static void BuildWorld()
	{
		// Both singletons are replaced on every Start, so every later lookup sees only this
		// world's items, recipes and prefabs.
		ObjectDB.instance = new GameObject("ObjectDB").AddComponent<ObjectDB>();
		ZNetScene.instance = new GameObject("ZNetScene").AddComponent<ZNetScene>();
		foreach (var metal in new[] { "Tin", "TinOre", "Copper", "CopperOre", "Bronze", "BronzeScrap", "Iron", "IronScrap", "Silver", "SilverOre",
			"BlackMetal", "BlackMetalScrap", "FlametalNew", "FlametalOreNew", "Flametal", "FlametalOre", "Gold", "GoldOre" })
			AddItem(metal, 50).m_teleportable = false;
		foreach (var material in new[] { "Coal", "Thunderstone", "Wood", "Resin" })
			AddItem(material, 50);
		AddItem("SwordBronze", 1, ItemDrop.ItemData.ItemType.OneHandedWeapon);
		AddItem("ArrowWood", 100, ItemDrop.ItemData.ItemType.Ammo);
		AddItem("BronzeNails", 100);
		AddItem("QueensJam", 10, ItemDrop.ItemData.ItemType.Consumable);
		AddItem("DragonEgg", 1).m_questItem = true;
		AddItem("Fish1", 1, ItemDrop.ItemData.ItemType.Fish);
		AddItem("TrophyDeer", 20);
		ObjectDB.instance.GetItemPrefab("TrophyDeer").GetComponent<ItemDrop>().m_autoDestroy = false;
		// Each tuple is (item, amount, per level). For example, SwordBronze needs 8 Bronze and 2
		// Wood at quality 1, plus a per-level figure of 4 Bronze.
		AddRecipe("SwordBronze", 1, ("Bronze", 8, 4), ("Wood", 2, 0));
		AddRecipe("ArrowWood", 20, ("Wood", 8, 0));
		AddRecipe("BronzeNails", 10, ("Bronze", 1, 0));
		AddRecipe("QueensJam", 4, ("Resin", 2, 0));

		// The incinerator keeps its Container on a child object. Container's Awake runs inside
		// AddComponent and creates a 3 by 2 inventory named "container".
		var incinerator = AddPrefab("incinerator");
		incinerator.AddComponent<Piece>();
		s_incinerator = incinerator.AddComponent<Incinerator>();
		var inner = new GameObject("container");
		inner.transform.parent = incinerator.transform;
		s_incinerator.m_container = inner.AddComponent<Container>();
		// Each fire starts with 3 fuel out of Fireplace's default maximum of 10.
		foreach (var fire in new[] { "bonfire", "fire_pit_iron", "fire_pit", "hearth" })
			AddPrefab(fire).AddComponent<Fireplace>().m_fuel = 3f;

		s_player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
	}

	/// <summary>
	/// The prefab's ItemData points back at the prefab as its drop prefab. The name becomes
	/// "$item_" plus the lowercased name, so "TinOre" gives "$item_tinore". The shared data is
	/// returned so callers can set flags on it.
	/// </summary>
	private static ItemDrop.ItemData.SharedData AddItem(string name, int maxStack, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
	{
		var prefab = new GameObject(name);
		var data = prefab.AddComponent<ItemDrop>().m_itemData;
		data.m_dropPrefab = prefab;
		data.m_shared = new ItemDrop.ItemData.SharedData { m_name = "$item_" + name.ToLowerInvariant(), m_maxStackSize = maxStack, m_itemType = type };
		ObjectDB.instance.m_items.Add(prefab);
		return data.m_shared;
	}

	/// <summary>
	/// Every item name, including those of the resources, must already have been added by AddItem.
	/// </summary>
	private static void AddRecipe(string item, int amount, params (string Item, int Amount, int PerLevel)[] resources) =>
		ObjectDB.instance.m_recipes.Add(new Recipe
		{
			name = "Recipe_" + item,
			m_item = ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>(),
			m_amount = amount,
			m_resources = resources.Select(r => new Piece.Requirement
				{ m_resItem = ObjectDB.instance.GetItemPrefab(r.Item).GetComponent<ItemDrop>(), m_amount = r.Amount, m_amountPerLevel = r.PerLevel }).ToArray(),
		});

	/// <summary>
	/// Registering in ZNetScene lets Fire and GlobalStatic.TryGetPrefab find the prefab by its
	/// exact name.
	/// </summary>
	private static GameObject AddPrefab(string name)
	{
		var prefab = new GameObject(name);
		prefab.AddComponent<ZNetView>();
		ZNetScene.instance.m_prefabs.Add(prefab);
		return prefab;
	}

	/// <summary>
	/// MemberwiseClone copies shallowly, so the new item shares the prefab's SharedData.
	/// Inventory.AddItem compares SharedData by reference to find matching stacks. An unknown name
	/// throws an ArgumentException, which Run reports.
	/// </summary>
	private static ItemDrop.ItemData NewItem(string name, int amount = 1, int quality = 1)
	{
		var prefab = ObjectDB.instance.GetItemPrefab(name) ?? throw new ArgumentException("Unknown item: " + name);
		var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
		item.m_stack = amount;
		item.m_quality = quality;
		return item;
	}

	/// <summary>
	/// A missing prefab and a prefab without a Fireplace both end in the same ArgumentException.
	/// </summary>
	private static Fireplace Fire(string name) =>
		ZNetScene.instance.m_prefabs.Find(p => p.name == name)?.GetComponent<Fireplace>() ?? throw new ArgumentException("Unknown fire: " + name);

	/// <summary>
	/// This matches only the window that is open now, by its GameObject's name. Any other fire name
	/// throws.
	/// </summary>
	private static VirtualInventory Window(string fire) =>
		VirtualInventory.Current && VirtualInventory.Current.name == fire ? VirtualInventory.Current : throw new ArgumentException("No window open on " + fire);

	/// <summary>The inventory of the obliterator, or of the window that is open on the named fire.</summary>
	private static Inventory Where(string where) => where == "obliterator" ? s_incinerator.m_container.GetInventory() : Window(where).GetInventory();

	/// <summary>
	/// A destroyed GameObject tests false, so this returns the most recent object still on the
	/// ground, or null if there is none.
	/// </summary>
	private static GameObject Newest() => s_ground.FindLast(go => go);

	/// <summary>
	/// The "(Clone)" suffix mimics a spawned instance, and GetPrefabName strips it off again. The
	/// ZNetView lets Pickup destroy the object. autoDestroy is copied from the prefab, so a dropped
	/// TrophyDeer gets false.
	/// </summary>
	private static ItemDrop Lay(string name, int amount, bool autoPickup)
	{
		var go = new GameObject(name + "(Clone)");
		go.AddComponent<ZNetView>();
		var drop = go.AddComponent<ItemDrop>();
		drop.m_itemData = NewItem(name, amount);
		drop.m_autoPickup = autoPickup;
		drop.m_autoDestroy = drop.m_itemData.GetPrefabItemDrop().m_autoDestroy;
		s_ground.Add(go);
		Console.WriteLine($"On the ground: {name} x{amount}");
		return drop;
	}

	/// <summary>
	/// A missing argument gives the fallback. Text that is not a number throws a FormatException,
	/// which Run reports.
	/// </summary>
	private static int Arg(string[] args, int index, int fallback) => args.Length > index ? int.Parse(args[index]) : fallback;

	/// <summary>
	/// rest is the trimmed text after the command word. For example, "set A.B = 5" gives args[0]
	/// "set" and rest "A.B = 5". Only argument, format and index errors are caught and printed; any
	/// other exception propagates.
	/// </summary>
	public static void Run(string line)
	{
		var args = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (args.Length == 0)
			return;
		try
		{
			Execute(args, line.Trim()[args[0].Length..].Trim());
		}
		catch (Exception e) when (e is ArgumentException or FormatException or IndexOutOfRangeException)
		{
			Console.WriteLine("Error: " + e.Message);
		}
	}

	private static void Execute(string[] args, string rest)
	{
		switch (args[0])
		{
			case "set":
				// The split is made at the first '=' only, so a value may itself contain '='. A
				// line without '=' makes setting[1] throw IndexOutOfRangeException.
				var setting = rest.Split('=', 2);
				var name = setting[0].Trim();
				var entry = Zen.Lib.Config.Config.Entries.Find(e => $"{e.Definition.Section}.{e.Definition.Key}" == name)
					?? throw new ArgumentException("Unknown setting: " + name);
				entry.SetSerializedValue(setting[1].Trim());
				Console.WriteLine($"{name} = {entry.BoxedValue}");
				break;
			case "god":
				// Any word other than "on" turns god mode off.
				s_player.m_godMode = args[1] == "on";
				break;
			case "alt":
				if (args[1] == "on")
					ZInput.m_held.Add(KeyCode.LeftAlt);
				else
					ZInput.m_held.Remove(KeyCode.LeftAlt);
				break;
			case "put":
				// The arguments are place, item, amount and quality, with amount and quality
				// defaulting to 1. Items put into the obliterator go straight into its inventory.
				// Items put into a fire go through the window's TryAddItem, which first asks the
				// owner's IsAddItemValid.
				var item = NewItem(args[2], Arg(args, 3, 1), Arg(args, 4, 1));
				var added = args[1] == "obliterator" ? Where(args[1]).AddItem(item) : Window(args[1]).TryAddItem(item);
				Console.WriteLine(added ? $"Put {args[2]} x{Arg(args, 3, 1)} into {args[1]}" : $"Refused: {args[2]}");
				break;
			case "show":
				// Items are listed row by row, then left to right within each row.
				var items = Where(args[1]).GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).ToList();
				Console.WriteLine(items.Count == 0 ? "(empty)" : string.Join("\n", items.Select(i =>
					$"[{i.m_gridPos.x},{i.m_gridPos.y}] {i.m_dropPrefab.name} x{i.m_stack}" + (i.m_quality > 1 ? $" q{i.m_quality}" : ""))));
				break;
			case "press":
				// The incinerate coroutine waits one second before it acts. Advancing two seconds
				// lets that wait, and any other wait due in that time, finish.
				s_incinerator.OnIncinerate(s_player);
				MonoBehaviour.Advance(2f);
				break;
			case "recipe":
				var piece = s_incinerator.GetComponent<Piece>();
				Console.WriteLine(string.Join(", ", piece.m_resources.Select(r => $"{r.m_resItem.name} x{r.m_amount}")) + " - " + piece.m_description);
				break;
			case "drop":
			case "spawn":
				// Both commands lay an item. Only spawn marks it for auto pickup.
				Lay(args[1], Arg(args, 2, 1), args[0] == "spawn");
				break;
			case "fish":
				// The Fish component points at the ItemDrop on its own object. m_inWater stays
				// false, so the fish counts as out of water.
				var fish = Lay("Fish1", 1, false).gameObject.AddComponent<Fish>();
				fish.m_itemDrop = fish.GetComponent<ItemDrop>();
				break;
			case "ward":
				if (args[1] == "on")
					PrivateArea.m_allAreas.Add(new GameObject("guard_stone").AddComponent<PrivateArea>());
				else
					PrivateArea.m_allAreas.Clear();
				break;
			case "smash":
				// A held key: a first call, then repeats on whatever is in front, until a popup opens.
				for (var i = 0; i < 3 && !UnifiedPopup.IsVisible() && Newest() is { } go; i++)
				{
					// A fish object also carries an ItemDrop, so Fish is checked first.
					if (go.TryGetComponent(out Fish caught))
						caught.Interact(s_player, i > 0, true);
					else
						go.GetComponent<ItemDrop>().Interact(s_player, i > 0, true);
				}
				break;
			case "yes":
			case "no":
				// Does nothing when no popup is open.
				UnifiedPopup.Click(args[0] == "yes");
				break;
			case "hover":
				Console.WriteLine(args[1] == "ground"
					? (Newest() ?? throw new ArgumentException("Nothing on the ground")).GetComponent<ItemDrop>().GetHoverText()
					: Fire(args[1]).GetHoverText());
				break;
			case "fuel":
				Fire(args[1]).m_fuel = float.Parse(args[2]);
				break;
			case "open":
				// alt is always passed as true here, whatever the state of the alt key.
				Fire(args[1]).Interact(s_player, false, true);
				break;
			case "close":
				// Close clears Current before it calls the owner's OnClose.
				if (VirtualInventory.Current)
					VirtualInventory.Current.Close();
				break;
			case "wait":
				// Time advances in frames of at most a tenth of a second, so "wait 0.25" runs
				// three frames.
				MonoBehaviour.Advance(float.Parse(args[1]));
				break;
			case "help":
				Console.WriteLine(s_plugin.Help);
				break;
			default:
				Console.WriteLine("Unknown command: " + args[0]);
				break;
		}
	}
}
