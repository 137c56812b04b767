// Stand-in for the game's own classes (global namespace): just enough game behaviour for the plug-in
// to run; what the game would show is printed to the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public struct Vector2i(int x, int y)
{
	public int x = x, y = y;
}

public class Localization
{
	public static readonly Localization instance = new();

	/// <summary>
	/// Returns the text unchanged, so tokens such as "$item_wood" stay as they are. The game's
	/// Localization translates them.
	/// </summary>
	public string Localize(string text) => text;
}

public static class Utils
{
	public static string GetPrefabName(string name) => name.EndsWith("(Clone)") ? name[..^7] : name;
}

public class MessageHud
{
	public enum MessageType
	{
		TopLeft,
		Center,
	}
}

public class Character : MonoBehaviour
{
	public bool m_godMode;

	public bool InGodMode() => m_godMode;

	public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) =>
		Console.WriteLine($"[{type}] {msg}" + (amount > 0 ? $" x{amount}" : ""));
}

public class Humanoid : Character
{
	/// <summary>
	/// Prints the pickup message and destroys the object, and always returns true. The item goes
	/// into no inventory, whereas the game's Pickup puts it in the character's inventory.
	/// </summary>
	public bool Pickup(GameObject go)
	{
		var item = go.GetComponent<ItemDrop>().m_itemData;
		Message(MessageHud.MessageType.TopLeft, "$msg_added " + item.m_shared.m_name, item.m_stack);
		go.GetComponent<ZNetView>().Destroy();
		return true;
	}
}

public class Player : Humanoid
{
	public static Player m_localPlayer;

	public void DoInteractAnimation(GameObject target) { }
}

public class ItemDrop : MonoBehaviour
{
	public ItemData m_itemData = new();
	public bool m_autoPickup = true;
	public bool m_autoDestroy = true;
	public ZNetView m_nview => GetComponent<ZNetView>();

	public bool Interact(Humanoid character, bool repeat, bool alt) => !repeat && character.Pickup(gameObject);

	public string GetHoverText() =>
		m_itemData.m_shared.m_name + (m_itemData.m_stack > 1 ? $" x{m_itemData.m_stack}" : "") + "\n[$KEY_Use] $inventory_pickup";

	public class ItemData
	{
		public SharedData m_shared = new();
		public int m_stack = 1;
		public int m_quality = 1;
		public int m_worldLevel;
		public Vector2i m_gridPos;
		public GameObject m_dropPrefab;

		public ItemData Clone() => (ItemData)MemberwiseClone();

		public bool IsEquipable() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.Ammo;

		public Sprite GetIcon() => m_shared.m_icons.FirstOrDefault();

		public enum ItemType
		{
			Material,
			Consumable,
			OneHandedWeapon,
			Ammo,
			Fish,
		}

		public class SharedData
		{
			public string m_name = "";
			public string m_description = "";
			public ItemType m_itemType;
			public int m_maxStackSize = 1;
			public bool m_teleportable = true;
			public bool m_questItem;
			public Sprite[] m_icons = Array.Empty<Sprite>();
		}
	}
}

public class Fish : MonoBehaviour
{
	public ItemDrop m_itemDrop;
	public bool m_inWater;

	public bool IsOutOfWater() => !m_inWater;

	public bool Interact(Humanoid character, bool repeat, bool alt) => !repeat && character.Pickup(gameObject);
}

public class Inventory(string name, Sprite bkg, int w, int h)
{
	private readonly List<ItemDrop.ItemData> m_inventory = new();

	public string GetName() => name;

	public int NrOfItems() => m_inventory.Count;

	public int GetEmptySlots() => w * h - m_inventory.Count;

	public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

	public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

	public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

	public void RemoveAll() => m_inventory.Clear();

	/// <summary>Tops up stacks of the same item first, then takes the first empty slot.</summary>
	public bool AddItem(ItemDrop.ItemData item)
	{
		foreach (var stack in m_inventory.Where(i => i.m_shared == item.m_shared && i.m_quality == item.m_quality))
		{
			var moved = Math.Min(item.m_stack, item.m_shared.m_maxStackSize - stack.m_stack);
			stack.m_stack += moved;
			item.m_stack -= moved;
		}

		for (var y = 0; y < h && item.m_stack > 0; y++)
			for (var x = 0; x < w; x++)
				if (AddItem(item, item.m_stack, x, y))
					return true;
		return item.m_stack == 0;
	}

	public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y)
	{
		if (GetItemAt(x, y) != null)
			return false;
		item.m_stack = amount;
		item.m_gridPos = new Vector2i(x, y);
		m_inventory.Add(item);
		return true;
	}
}

public class ObjectDB : MonoBehaviour
{
	public static ObjectDB instance;
	public List<GameObject> m_items = new();
	public List<Recipe> m_recipes = new();

	public GameObject GetItemPrefab(string name) => m_items.Find(go => go.name == name);

	public GameObject GetItemPrefab(ItemDrop.ItemData.SharedData shared) =>
		m_items.Find(go => go.GetComponent<ItemDrop>().m_itemData.m_shared == shared);
}

public class ZNetScene : MonoBehaviour
{
	public static ZNetScene instance;
	public List<GameObject> m_prefabs = new();
}

public class ZNetView : MonoBehaviour
{
	public void ClaimOwnership() { }

	public void Destroy() => Object.Destroy(gameObject);
}

public static class ZInput
{
	public static readonly HashSet<KeyCode> m_held = new();

	public static bool GetKey(KeyCode key) => m_held.Contains(key);
}

public class Recipe : ScriptableObject
{
	public ItemDrop m_item;
	public int m_amount = 1;
	public Piece.Requirement[] m_resources = Array.Empty<Piece.Requirement>();
}

public class Piece : MonoBehaviour
{
	public string m_description = "";
	public Requirement[] m_resources = Array.Empty<Requirement>();

	public class Requirement
	{
		public ItemDrop m_resItem;
		public int m_amount = 1;
		public int m_amountPerLevel;
		public bool m_upgraderResource;

		/// <summary>
		/// Above quality 1 this returns m_amountPerLevel as it is. The game multiplies it by the
		/// level less one, so quality 3 at 4 per level needs 8 there but 4 here.
		/// </summary>
		public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : m_amountPerLevel;
	}
}

public class EffectList
{
	/// <summary>
	/// Spawns nothing and returns an empty array, whereas the game instantiates the effect prefabs.
	/// </summary>
	public GameObject[] Create(Vector3 basePos, Quaternion baseRot) => Array.Empty<GameObject>();
}

/// <summary>A ward: the local player is on no ward's permitted list.</summary>
public class PrivateArea : MonoBehaviour
{
	public static readonly List<PrivateArea> m_allAreas = new();
	public float m_radius = 10f;

	public static bool CheckAccess(Vector3 point) =>
		!m_allAreas.Exists(a => a && Vector3.Distance(a.transform.position, point) <= a.m_radius);
}

public class Fireplace : MonoBehaviour
{
	public float m_fuel;
	public float m_maxFuel = 10f;
	public EffectList m_fuelAddedEffects = new();
	public ZNetView m_nview => GetComponent<ZNetView>();

	public bool IsBurning() => m_fuel > 0f;

	public void AddFuel(float fuel) => m_fuel = Math.Min(m_fuel + fuel, m_maxFuel);

	public string GetHoverText() => $"{name} ({Math.Ceiling(m_fuel)}/{m_maxFuel})\n[$KEY_Use] $piece_use";

	/// <summary>
	/// Adds one fuel without checking for or taking any wood from the user. The game's Fireplace
	/// requires the fuel item and consumes it.
	/// </summary>
	public bool Interact(Humanoid user, bool hold, bool alt)
	{
		if (hold || m_fuel >= m_maxFuel)
			return false;
		AddFuel(1f);
		user.Message(MessageHud.MessageType.Center, "$msg_fireadding $item_wood");
		return true;
	}
}

public class Container : MonoBehaviour
{
	public int m_width = 3;
	public int m_height = 2;
	public Piece m_piece;
	private Inventory m_inventory;

	public void Awake() => m_inventory = new Inventory(name, null, m_width, m_height);

	public Inventory GetInventory() => m_inventory;
}

public class Incinerator : MonoBehaviour
{
	public Container m_container;

	public bool OnIncinerate(Humanoid user)
	{
		StartCoroutine(Incinerate(user));
		return true;
	}

	/// <summary>
	/// After the effect, every stack in the machine leaves one Coal behind. Kept so that its
	/// compiled MoveNext holds the Incinerator in local 1 and the results in local 3.
	/// </summary>
	public IEnumerator Incinerate(Humanoid user)
	{
		yield return new WaitForSeconds(1f);
		var inventory = m_container.GetInventory();
		var results = new List<ItemDrop>();
		for (var i = 0; i < inventory.NrOfItems(); i++)
			results.Add(ObjectDB.instance.GetItemPrefab("Coal").GetComponent<ItemDrop>());
		inventory.RemoveAll();
		foreach (var drop in results)
			inventory.AddItem(drop.m_itemData.Clone());
	}
}

public class Game : MonoBehaviour
{
	public static int m_worldLevel;

	public void Start() { }
}

public class YesNoPopup(string header, string text, Action yesCallback, Action noCallback, bool localizeText, bool pauseGame)
{
	public readonly string m_header = header, m_text = text;
	public readonly Action m_yes = yesCallback, m_no = noCallback;
}

public static class UnifiedPopup
{
	private static readonly Stack<YesNoPopup> s_popups = new();

	public static bool IsVisible() => s_popups.Count > 0;

	public static void Push(YesNoPopup popup)
	{
		s_popups.Push(popup);
		Console.WriteLine($"[Popup] {popup.m_header} {popup.m_text} (yes/no)");
	}

	public static void Pop() => s_popups.TryPop(out _);

	/// <summary>The player clicks yes or no on the popup in front.</summary>
	public static void Click(bool yes)
	{
		if (s_popups.TryPeek(out var popup))
			(yes ? popup.m_yes : popup.m_no)();
	}
}
