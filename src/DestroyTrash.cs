using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenRecycle;

internal static class DestroyTrash
{
	/// <summary>
	/// Important stuff can not be smashed with obliterator, because we could eventually give a list of restricted items to the config
	/// Right now important items are any item that has no-teleport flag, or equipable items *which will have no-teleport flag by default*
	/// </summary>
	/// <param name="itemDrop"></param>
	/// <returns></returns>
	public static bool IsImportant(this ItemDrop itemDrop) => IsImportant(itemDrop.m_itemData, itemDrop.m_autoDestroy);

	public static bool IsImportant(this ItemDrop.ItemData itemData) => IsImportant(itemData, itemData.GetPrefabItemDrop().m_autoDestroy);

	/// <summary>
	/// Important means equipable, not teleportable, or a drop that does not auto-destroy; a
	/// god-mode player holding LeftAlt skips all of these.
	/// </summary>
	private static bool IsImportant(ItemDrop.ItemData itemData, bool isDropAutoDestroy)
	{
		if (Player.m_localPlayer.IsGodMode() && ZInput.GetKey(KeyCode.LeftAlt))
			// when in godmode, holding altkey will bypass important restriction
			return false;

		return itemData.IsEquipable() || !itemData.m_shared.m_teleportable || !isDropAutoDestroy;
	}
}
