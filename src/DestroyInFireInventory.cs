using System.Collections;
using UnityEngine;
using Zen.Lib;

namespace ZenRecycle;

internal class DestroyInFireInventory : VirtualInventory
{
	private Fireplace _fire;
	private Fireplace Fire => _fire ? _fire : (_fire = GetComponent<Fireplace>());

	private Coroutine _burning;

	/// <summary>
	/// A fixed 3 by 3 grid, so one burn takes at most nine stacks.
	/// </summary>
	protected override Inventory Inventory { get; } = new Inventory("$prompt_destroy", null, 3, 3);

	protected override bool IsWarded() => false;

	protected override bool IsStackAllButtonVisible() => true;

	protected override ZNetView GetZNetView() => Fire.m_nview;

	protected override bool OnHoldToStack() => true;

	protected override bool IsOwnerRequired => false;

	/// <summary>
	/// Load and clear are empty, so burning leaves through BurnItems only and nothing is restored.
	/// </summary>
	protected override void LoadInventory() { }

	public override void ClearInventory() { }

	/// <summary>
	/// Only ProtectImportant blocks items here; AdminOnly is checked before the window opens.
	/// </summary>
	protected override bool IsAddItemValid(ItemDrop.ItemData item) => Configs.DestroyRuleFire.Value != Configs.DestroyOptionFire.ProtectImportant || !DestroyTrash.IsImportant(item);

	/// <summary>
	/// Opening again cancels a pending burn, so items can still be taken back during the delay.
	/// </summary>
	protected override void OnOpenAllow()
	{
		StopBurning();
	}

	protected override void OnClose()
	{
		if (IsEmpty) return;

		// Each close restarts the delay from the beginning.
		StartBurning();
		if (Player.m_localPlayer)
		{
			Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$se_burning_name ...");
			Player.m_localPlayer.DoInteractAnimation(Fire.gameObject);
		}
	}

	private void StopBurning()
	{
		if (_burning == null) return;

		StopCoroutine(_burning);
		_burning = null;
	}

	private void StartBurning()
	{
		StopBurning();
		_burning = StartCoroutine(BurnItems());
	}

	private IEnumerator BurnItems()
	{
		// 5s delay before destroying
		yield return new WaitForSeconds(5f);
		// When the fire has gone out, the burn waits until it is lit again instead of giving up.
		yield return new WaitUntil(Fire.IsBurning);

		// The player may have emptied the window during the wait, and then nothing is burned or
		// refuelled.
		if (IsEmpty) yield break;

		// add a bit of fuel time for feedback when fuel all gets used up yet fire is still burning super low
		// this lets the player know when the fire is about to go out since it would be too hard to tell otherwise
		Fire.AddFuel(float.Epsilon);
		DisplayFlameFX();

		Inventory.RemoveAll();
	}

	private void DisplayFlameFX()
	{
		var pieceTransform = transform;
		Fire.m_fuelAddedEffects.Create(pieceTransform.position, pieceTransform.rotation);
	}
}
