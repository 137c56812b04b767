/*
 * Turns an inventory's items into recycled materials. Each non-consumable item is broken down by
 * its lowest-yield crafting recipe or by a configured melt conversion, and one resulting material
 * is picked at random to take its grid slot. Recipe amounts are summed over the item's quality
 * levels and scaled by the recycle percentage. They are also scaled by the item's stack relative
 * to the recipe's output, then clamped to the material's max stack. Melt conversions are read from
 * a config string on each use, and one shared Random drives both the material pick and the melt
 * choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zen;
using Zen.Lib;

namespace ZenRecycle;

internal static class Recycle
{
    private static readonly System.Random SharedRandom = new();

    private static bool TryGetRecipe(string prefabName, out Recipe recipe)
    {
        // Among recipes producing this prefab, the one with the smallest output amount is taken.
        // The assigned Unity object converts to bool, so the method returns true only when a
        // recipe was found.
        return recipe = ObjectDB.instance.m_recipes.Where((r) => r.m_item && r.m_item.GetPrefabName() == prefabName).OrderBy((r) => r.m_amount).FirstOrDefault();
    }

    /// <summary>
    /// Only the replacement items are returned; the inventory passed in isn't changed here.
    /// Consumables and items with no materials contribute nothing.
    /// </summary>
    public static List<ItemDrop.ItemData> Process(Inventory inventory)
    {
        Logging<Plugin>.Info($"Processing {inventory.NrOfItems()} items in {inventory.GetName()}");
        List<ItemDrop.ItemData> result = new();

        foreach ( ItemDrop.ItemData item in inventory.GetAllItems())
        {
            if (item.IsItemType(ItemDrop.ItemData.ItemType.Consumable))
            {
                Logging<Plugin>.Info($"{item.GetPrefabName()} is consumable, burn it.");
            }
            else
            {
                ItemDrop.ItemData[] disassembleResult = Disassemble(item);
                if (disassembleResult.Length > 0)
                {
                    // Only one material is kept per item, chosen uniformly at random, and the
                    // others are discarded.
                    ItemDrop.ItemData material = disassembleResult[SharedRandom.Next(disassembleResult.Length)];
                    material.m_gridPos = item.m_gridPos;
                    Logging<Plugin>.Info($"WINNER: {material.GetPrefabName()} x{material.m_stack}");
                    result.Add(material);
                }
            
            }
        }

        return result;
    }

    private static ItemDrop.ItemData[] Disassemble(ItemDrop.ItemData item)
    {
        string prefabName = item.GetPrefabName();
        if (Configs.NoRecycleItems.Value.Contains(prefabName, true))
        {
            Logging<Plugin>.Info($"Recycle not allowed: {prefabName}");
            return Array.Empty<ItemDrop.ItemData>();
        }

        Logging<Plugin>.Info($"Dissasemble: {prefabName} lvl {item.m_quality}");

        if (item.IsMelty())
        {
            // Melty items skip the recipe entirely, and a melt that rounds to zero yields an empty
            // array.
            return new ItemDrop.ItemData[] { Melt(item) }.Where(itm => itm.m_stack > 0).ToArray();
        }

        // Upgrade-only resources are left out, and requirements that reclaim nothing are dropped.
        // An item without a recipe yields nothing.
        ItemDrop.ItemData[] raws = TryGetRecipe(prefabName, out Recipe recipe) ? recipe.m_resources
            .Where(req => !req.m_upgraderResource)
            .Select(req =>ReclaimFromRequirement(req, item, recipe.m_amount))
            .Where(itm => itm.m_stack > 0)
            .ToArray() : Array.Empty<ItemDrop.ItemData>();

        // When this option is on, a result made of a single non-teleportable material is refused.
        if (Configs.NoRecycleSingleIngredientNoTeleport.Value && raws.Length == 1 && !raws[0].m_shared.m_teleportable)
        {
            Logging<Plugin>.Info($"Recycle not allowed, single item no-teleport: {prefabName}");
            return Array.Empty<ItemDrop.ItemData>();
        }

        return raws;
    }

    private static ItemDrop.ItemData ReclaimFromRequirement(Piece.Requirement req, ItemDrop.ItemData item, int recipeAmount)
    {
        ItemDrop.ItemData retrieved = req.m_resItem.m_itemData.Clone();
        retrieved.m_dropPrefab = ObjectDB.instance.GetItemPrefab(retrieved.m_shared);
        retrieved.m_worldLevel = Game.m_worldLevel;

        // Resources that don't stack always come back as exactly one.
        retrieved.m_stack = req.m_resItem.m_itemData.m_shared.m_maxStackSize > 1
            ? SumAmount(req, item, recipeAmount)
            : 1;

        retrieved.m_stack = Math.Min(retrieved.m_stack, retrieved.m_shared.m_maxStackSize);
        if (retrieved.m_stack == 0)
        {
            // Zero-stack results are returned as they are so that Disassemble can filter them out.
            return retrieved;   
        }

        if (retrieved.IsEquipable())
        {
            retrieved.m_quality = item.m_quality;
        }
        
        // Reclaimed materials that have their own melt conversion are turned into its output.
        return retrieved.IsMelty() ? Melt(retrieved) : retrieved;
    }


    /// <summary>
    /// Suppose the requirement gives 10 at level 1 and 5 at level 2: a quality 2 item totals 15,
    /// which rounds to 8 with RecyclePercent 0.5. A stack of 1 from a recipe making 2 gives a
    /// multiplier of 0.5, so 4 is returned. Rounding happens before the multiplier and truncation
    /// after it; quality 0 or below sums to nothing.
    /// </summary>
    private static int SumAmount(Piece.Requirement requirement, ItemDrop.ItemData item, int recipeAmount)
    {
        float recipeMultiplier = item.m_stack / (float)recipeAmount;

        int subTotal = Enumerable.Range(1, Math.Max(item.m_quality, 0)).Select(lvl => requirement.GetAmount(lvl)).Sum();

        return (int)(Mathf.RoundToInt(subTotal * Configs.RecyclePercent.Value) * recipeMultiplier);
    }

    private static bool IsMelty(this ItemDrop.ItemData item)
    {
        // The config string is parsed into a prefab-to-materials map on every call, keyed by the
        // text before ':'.
        return Configs.MeltConversion.Value.ToDictionary(':').Keys.Contains(item.GetPrefabName());
    }

    private static ItemDrop.ItemData Melt(ItemDrop.ItemData item)
    {
        Logging<Plugin>.Info($"Melting: {item.GetName()}");
        // An item with no entry is returned unchanged.
        if (!Configs.MeltConversion.Value.ToDictionary(':').TryGetValue(item.GetPrefabName(), out string materials))
        {
            return item;
        }

        (string name, int amount) = PreProcess(materials, item.m_stack);

        return CreateItem(name, amount);
    }

    /// <summary>
    /// Materials take the form name%percent, separated by '|', and a missing or unparsable percent
    /// counts as 100%. The entry is picked uniformly rather than weighted by percent. For example,
    /// "A%50|B" with a stack of 4 gives either A x2 or B x4.
    /// </summary>
    private static (string Name, int Amount) PreProcess(string materials, int stackSize)
    {
        List<(string name, float percent)> split = new();
        foreach (string piece in materials.Trim().Split('|'))
        {
            string[] parts = piece.Split(new [] { '%' }, 2);
            string name = parts[0].Trim();

            
            if (parts.Length <= 1 || !float.TryParse(parts[1].Trim(), out float result))
            {
                result = 1;
            }
            else
            {
                result /= 100f;
            }
                
            split.Add((name, result));
        }
        
        (string selectedName, float percent) = split[SharedRandom.Next(split.Count)];
        
        return (selectedName, Mathf.RoundToInt(percent * stackSize));
    }

    private static ItemDrop.ItemData CreateItem(string prefabName, int stackSize)
    {
        GameObject go = ObjectDB.instance.GetItemPrefab(prefabName);
        if (!go)
        {
            // An unknown prefab name falls back to Coal so the recycle still yields an item.
            Logging<Plugin>.Error(prefabName + " is not in the ObjectDB. Check your config file for syntax errors.  Here is some Coal instead.");
            go = ObjectDB.instance.GetItemPrefab("Coal");
        }

        ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = go;
        // The requested stack is clamped to the prefab's max stack size.
        item.m_stack = Math.Min(stackSize, item.m_shared.m_maxStackSize);
        item.m_worldLevel = Game.m_worldLevel;
        Logging<Plugin>.Info($"Create: {prefabName} Stack: {item.m_stack}");
        return item;
    }
}
