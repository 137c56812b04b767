// Working replacement for Zen.Lib, the maker's helper library, written from its callers in the plug-in:
// the mod's start-up and config sync, config entries, string lists, prefab look-ups, the virtual
// inventory window, help text and small extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Zen.Lib
{
	public static class Lib
	{
		public const string PluginGUID = "Zen.Lib";
	}

	public abstract class ZenMod : BaseUnityPlugin
	{
		public HelpInfo Help => GetHelpInfo();

		protected abstract void Setup();
		protected abstract void TitleScene(bool isFirstBoot);
		protected abstract void WorldStart();
		protected abstract void Shutdown();
		protected abstract HelpInfo GetHelpInfo();
	}

	/// <summary>
	/// On Awake applies the mod's Harmony patches and runs Setup; when the world starts runs WorldStart,
	/// then ConfigSync, which runs again whenever a synced config entry changes.
	/// </summary>
	public abstract class ZenMod<T> : ZenMod where T : ZenMod<T>
	{
		private static T s_instance;

		protected event Action ConfigSync;

		protected void Awake()
		{
			s_instance = (T)this;
			var harmony = new Harmony(typeof(T).GetCustomAttribute<BepInPlugin>().GUID);
			harmony.PatchAll(typeof(T).Assembly);
			harmony.Patch(AccessTools.Method(typeof(Game), nameof(Game.Start)), postfix: new HarmonyMethod(typeof(ZenMod<T>), nameof(OnWorldStart)));
			Setup();
			Config.Config.SyncedChanged += () => ConfigSync?.Invoke();
		}

		private static void OnWorldStart()
		{
			s_instance.WorldStart();
			s_instance.ConfigSync?.Invoke();
		}
	}

	public static class Logging<T>
	{
		public static void Info(object message) => Log("Info", message);
		public static void Warning(object message) => Log("Warning", message);
		public static void Error(object message) => Log("Error", message);

		private static void Log(string level, object message) => Console.WriteLine($"[{level,-7}:{typeof(T).Namespace}] {message}");
	}

	public class HelpInfo(string title, string text)
	{
		/// <summary>The entry's key and value with its description, or only the description's first line.</summary>
		public static string Format(ConfigEntryBase entry, bool multiline = true) =>
			$"{entry.Definition.Key} = {entry.BoxedValue}\n" + (multiline ? entry.Description.Replace("\r\n", "\n") : entry.Description.Split('\r')[0]);

		public override string ToString() => $"{title}\n{text}";
	}

	public static class GlobalStatic
	{
		public static T GetPrefab<T>(string name) where T : Component => TryGetPrefab(name, out T component) ? component : null;

		/// <summary>Looks in the scene's prefabs, then in the ObjectDB's items.</summary>
		public static bool TryGetPrefab<T>(string name, out T component, bool ignoreCase = false) where T : Component
		{
			var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			var prefab = ZNetScene.instance.m_prefabs.Concat(ObjectDB.instance.m_items).FirstOrDefault(p => string.Equals(p.name, name, comparison));
			component = prefab ? prefab.GetComponent<T>() : null;
			return component != null;
		}
	}

	/// <summary>Counts per key; a missing key counts 0.</summary>
	public class Tally<T> : Dictionary<T, int>
	{
		public new int this[T key]
		{
			get => TryGetValue(key, out var count) ? count : 0;
			set => base[key] = value;
		}
	}

	public static class UI
	{
		public const string PromptInteractAlt = "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>]";
	}

	public static class UIColor
	{
		public const string MinorInfo = "#A0A0A0";
	}

	/// <summary>
	/// An inventory window that a component holds: opened from its object, it takes only the items
	/// its owner allows and tells the owner when it closes.
	/// </summary>
	public abstract class VirtualInventory : MonoBehaviour
	{
		public static VirtualInventory Current { get; private set; }

		protected abstract Inventory Inventory { get; }
		protected abstract bool IsOwnerRequired { get; }
		protected bool IsEmpty => Inventory.NrOfItems() == 0;

		protected abstract bool IsWarded();
		protected abstract bool IsStackAllButtonVisible();
		protected abstract ZNetView GetZNetView();
		protected abstract bool OnHoldToStack();
		protected abstract void LoadInventory();
		public abstract void ClearInventory();
		protected abstract bool IsAddItemValid(ItemDrop.ItemData item);
		protected abstract void OnOpenAllow();
		protected abstract void OnClose();

		public static bool TryRequestOpenFrom(GameObject go)
		{
			if (!go.TryGetComponent(out VirtualInventory window))
				return false;
			window.OnOpenAllow();
			window.LoadInventory();
			Current = window;
			Console.WriteLine($"[Window] {window.Inventory.GetName()} opened on {go.name}");
			return true;
		}

		public Inventory GetInventory() => Inventory;

		public bool TryAddItem(ItemDrop.ItemData item) => IsAddItemValid(item) && Inventory.AddItem(item);

		public void Close()
		{
			Current = null;
			OnClose();
		}
	}

	public static class Extensions
	{
		public static bool IsGodMode(this Player player) => player && player.InGodMode();

		public static string GetPrefabName(this UnityEngine.Object obj) => Utils.GetPrefabName(obj.name);

		public static string GetPrefabName(this ItemDrop.ItemData item) => item.m_dropPrefab.GetPrefabName();

		public static ItemDrop GetPrefabItemDrop(this ItemDrop.ItemData item) => item.m_dropPrefab.GetComponent<ItemDrop>();

		public static string GetName(this ItemDrop itemDrop) => itemDrop.m_itemData.GetName();

		public static string GetName(this ItemDrop.ItemData item) => item.m_shared.m_name;

		public static Sprite GetIcon(this ItemDrop itemDrop) => itemDrop.m_itemData.GetIcon();

		public static bool IsItemType(this ItemDrop.ItemData item, ItemDrop.ItemData.ItemType type) => item.m_shared.m_itemType == type;

		/// <summary>An item that is part of a built piece, not loose on the ground.</summary>
		public static bool IsPiece(this ItemDrop itemDrop) => itemDrop.GetComponentInParent<Piece>() != null;

		public static bool CanAccessWard(this Vector3 position) => PrivateArea.CheckAccess(position);

		public static string InsertInteractAlt(this string hoverText, string action) => $"{hoverText}\n{UI.PromptInteractAlt} {action}";

		public static string Localize(this string text) => Localization.instance.Localize(text);
	}
}

namespace Zen.Lib.Config
{
	public static class Config
	{
		public static readonly List<ConfigEntryBase> Entries = new();

		internal static event Action SyncedChanged;

		public static ConfigEntry<T> Define<T>(bool isSynced, string section, string key, T defaultValue, string description) =>
			Define(isSynced, section, key, defaultValue, null, description);

		public static ConfigEntry<T> Define<T>(bool isSynced, string section, string key, T defaultValue, AcceptableValueBase acceptableValues, string description)
		{
			var entry = new ConfigEntry<T>(new ConfigDefinition(section, key), defaultValue, acceptableValues, description);
			if (isSynced)
				entry.SettingChanged += (_, _) => SyncedChanged?.Invoke();
			Entries.Add(entry);
			return entry;
		}

		public static AcceptableValueRange<T> AcceptRange<T>(T minValue, T maxValue) where T : IComparable => new(minValue, maxValue);
	}

	/// <summary>A config value that is a comma separated list; entries may be "key:value" pairs.</summary>
	public class StringList : List<string>
	{
		public StringList() { }

		public StringList(IEnumerable<string> items) : base(items) { }

		public static StringList Empty => new();

		public bool Contains(string value, bool ignoreCase) =>
			Exists(s => string.Equals(s, value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));

		public Dictionary<string, string> ToDictionary(char separator = ':')
		{
			var pairs = new Dictionary<string, string>();
			foreach (var pair in this.Select(s => s.Split(separator, 2)))
				pairs[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : "";
			return pairs;
		}

		/// <summary>"item:amount" entries as a piece's requirements; items the game lacks are left out.</summary>
		public Piece.Requirement[] ToRequirements() => ToDictionary()
			.Select(pair => new Piece.Requirement { m_resItem = GlobalStatic.GetPrefab<ItemDrop>(pair.Key), m_amount = int.Parse(pair.Value) })
			.Where(requirement => requirement.m_resItem)
			.ToArray();

		public override string ToString() => string.Join(", ", this);
	}
}
