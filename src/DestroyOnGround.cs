/*
 * Lets the player destroy item drops lying on the ground, including fish out of water, by holding
 * the alternate interact key. Harmony prefixes on the two Interact methods both pass into
 * Interact, which decides whether the game's own interaction is skipped. Interact then hands the
 * drop to DestroyItem, which applies the configured ground rule and runs the destroy callback at
 * once, asks for confirmation first, or refuses. The callback shows a message, plays the interact
 * animation and smashes the drop over the network. A hover-text postfix repeats the same checks so
 * the destroy prompt appears only when it applies.
 */
using System;
using HarmonyLib;
using UnityEngine;
using Zen;
using Zen.Lib;

namespace ZenRecycle;

[HarmonyPatch]
public static class DestroyOnGround
{
    /// <summary>
    /// Set after a smash. While it is set, repeat calls return early with runOriginal still true,
    /// so the game's Interact runs for them. Any call that gets past that check, such as the first
    /// press of a new hold, clears it.
    /// </summary>
    private static bool _smashedOnce;

    /// <summary>
    /// Holding left Alt while in god mode lets protected important items be destroyed, and it
    /// removes the strikethrough from their prompt.
    /// </summary>
    private static bool IsAdminOverride => Player.m_localPlayer.IsGodMode() && ZInput.GetKey(KeyCode.LeftAlt);
    
    /// <summary>
    /// Setting runOriginal to false skips the game's Interact, and result becomes the value handed
    /// back to its caller. Leaving runOriginal true lets the normal pickup run.
    /// </summary>
    private static void Interact(ItemDrop itemDrop, Humanoid character, bool alt, bool repeat, ref bool runOriginal, ref bool result)
    {
        if (!Configs.DestroyAllowGround.Value) return;
        if (!alt) return;
        if (itemDrop.IsPiece()) return;

        if (_smashedOnce && repeat) return;
        _smashedOnce = false;
        
        // From here the game's interaction is skipped, even when the steps below return without
        // destroying anything.
        runOriginal = false;
        // The first press only suppresses the pickup. Destruction happens only on repeat calls, so
        // the key must be held.
        if (!repeat) return;

        if (itemDrop.m_itemData.m_shared.m_questItem && !character.InGodMode())
        {
            character.Message(MessageHud.MessageType.Center, "Can not destroy quest items");
            return;
        }

        // With DestroyRequireDrop on, items marked for auto-pickup can't be destroyed, but their
        // pickup is still suppressed.
        if (Configs.DestroyRequireDrop.Value && itemDrop.m_autoPickup) return;

        result = false;

        // Outside a ward the player can access, only god mode allows destruction.
        if (!itemDrop.transform.position.CanAccessWard() && !Player.m_localPlayer.InGodMode()) return;
            
        // The return value is ignored. Under a confirmation rule the callback runs later, from the
        // popup's Yes button.
        DestroyItem(itemDrop, () =>
        {
            Player player = Player.m_localPlayer;
                    
            player.Message(
                MessageHud.MessageType.TopLeft,
                itemDrop.GetName() + " $caption_destroyed",
                itemDrop.m_itemData.m_stack,
                itemDrop.GetIcon());
                
            player.DoInteractAnimation(itemDrop.gameObject);
                    
            itemDrop.SmashIt();
            _smashedOnce = true;
        });
    }

    private static void SmashIt(this ItemDrop itemDrop)
    {
        itemDrop.DisplaySmashFX();
        // Ownership is claimed first so the local client is the one destroying the networked
        // object.
        itemDrop.m_nview.ClaimOwnership();
        itemDrop.m_nview.Destroy();
    }

    private static void DisplaySmashFX(this ItemDrop itemDrop)
    {
        // The fire pit's fuel-added effect is reused as the smash effect. If that prefab is
        // missing, only a warning is logged and SmashIt still destroys the item.
        if (!GlobalStatic.TryGetPrefab("fire_pit", out Fireplace fire, true))
        {
            Logging<Plugin>.Warning("Prefab missing: fire_pit");
            return;
        }

        EffectList smashFx = fire.m_fuelAddedEffects;
        Transform transform = itemDrop.transform;
        smashFx.Create(transform.position, transform.rotation);
    }
    
    /// <summary>
    /// Both overloads work out whether the item is important and defer to the rule switch below.
    /// The result is false only when a protected item is refused.
    /// </summary>
    public static bool DestroyItem(ItemDrop.ItemData itemData, Action onDestroy) => DestroyItem(itemData, onDestroy, DestroyTrash.IsImportant(itemData));
    public static bool DestroyItem(ItemDrop itemDrop, Action onDestroy) => DestroyItem(itemDrop.m_itemData, onDestroy, DestroyTrash.IsImportant(itemDrop));
    
    private static bool DestroyItem(ItemDrop.ItemData itemData, Action onDestroy, bool isImportant)
    {
        // True is returned even when nothing is destroyed yet, because a confirmation popup is
        // pending, or nothing is destroyed at all, as with AdminOnly outside god mode. For
        // example, ProtectImportantAskOther refuses an important item unless IsAdminOverride
        // holds, and asks before destroying any other item.
        switch (Configs.DestroyRuleGround.Value)
        {
            case Configs.DestroyOptionGround.Everything:
                onDestroy.Invoke();
                break;
            case Configs.DestroyOptionGround.ProtectImportant:
                if (!isImportant || IsAdminOverride)
                {
                    onDestroy.Invoke();
                }
                else
                {
                    DisplayProtected();
                    return false;
                }
                break;
            case Configs.DestroyOptionGround.ProtectImportantAskOther:
                if (!isImportant || IsAdminOverride)
                {
                    AskForConfirmation();
                }
                else
                {
                    DisplayProtected();
                    return false;
                }
                break;
            case Configs.DestroyOptionGround.AskImportant:
                if (isImportant)  AskForConfirmation();
                else onDestroy.Invoke();
                break;
            case Configs.DestroyOptionGround.AskEverything:
                AskForConfirmation();
                break;
            case Configs.DestroyOptionGround.AdminOnly:
                if (Player.m_localPlayer.InGodMode())
                {
                    onDestroy.Invoke();
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        void DisplayProtected()
        {
            if (Player.m_localPlayer)
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_cantremovenow");
        }

        void AskForConfirmation()
        {
            int stack = itemData.m_stack;
            // A stack of 5 gives " x5", while a single item shows no count.
            string amount = stack > 1 ? $" x{stack}" : string.Empty;

            string param = $"{itemData.GetName()}{amount}\n\n<size=-3><color={UIColor.MinorInfo}>{itemData.m_shared.m_description}</color></size>";
            
            // Yes runs the destroy callback and then closes the popup; No only closes it.
            UnifiedPopup.Push(new YesNoPopup("$prompt_destroy?", param, () =>
            {
                onDestroy.Invoke();
                UnifiedPopup.Pop();
            }, UnifiedPopup.Pop, true, false));   
        }
        
        return true;
    }
    
    [HarmonyPrefix, HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.Interact))]
    private static bool ItemDrop_Interact(ItemDrop __instance, Humanoid character, bool alt, bool repeat, ref bool __result)
    {
        bool runOriginal = true;
        Interact(__instance, character, alt, repeat, ref runOriginal, ref __result);
        return runOriginal;
    }
    
    [HarmonyPrefix, HarmonyPatch(typeof(Fish), nameof(Fish.Interact))]
    private static bool Fish_Interact(Fish __instance, Humanoid character, bool alt, bool repeat, ref bool __result)
    {
        bool runOriginal = true;
        // Only a fish out of water that has an ItemDrop is handled. Otherwise runOriginal stays
        // true and the game's Interact runs unchanged.
        if (__instance.IsOutOfWater() && __instance.m_itemDrop)
            Interact(__instance.m_itemDrop, character, alt, repeat, ref runOriginal, ref __result);
        return runOriginal;
    }

    /// <summary>
    /// The lower priority makes this postfix run after normal-priority ones, so the destroy line is
    /// appended after their changes.
    /// </summary>
    [HarmonyPostfix, HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.GetHoverText)), HarmonyPriority(Priority.LowerThanNormal)]
    private static void ItemDrop_GetHoverText(ItemDrop __instance, ref string __result)
    {
        if (!Configs.DestroyAllowGround.Value) return;
        if (__instance.IsPiece()) return;
        
        // These checks match those in Interact and DestroyItem, so the prompt is only added when
        // holding alt-interact could act.
        if (Configs.DestroyRuleGround.Value == Configs.DestroyOptionGround.AdminOnly &&
            !Player.m_localPlayer.InGodMode()) return;
        
        if (Configs.DestroyRequireDrop.Value && __instance.m_autoPickup) return;
        
        bool isImportant = DestroyTrash.IsImportant(__instance) && Configs.DestroyRuleGround.Value is
            Configs.DestroyOptionGround.ProtectImportant or Configs.DestroyOptionGround.ProtectImportantAskOther;
        
        string suffix = "$prompt_destroy ($ui_hold)";
        // A protected important item shows the prompt struck through unless the admin override is
        // held.
        if (isImportant && !IsAdminOverride) suffix = $"<s>{suffix}</s>";
        
        __result += ("\n" + UI.PromptInteractAlt + " " + suffix).Localize();
    }
}
