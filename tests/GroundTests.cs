/*
 * Each test checks destroying dropped items with the held alt interact, which the smash command
 * plays, with on-ground destruction switched on by the constructor. The tests cover the order in
 * which stacks are destroyed and what each destruction rule does per kind of item. They also cover
 * confirmation popups, the god-mode and alt overrides, and refusals for spawned, quest and warded
 * items. Hover prompts follow the same rules.
 */
using Xunit;

namespace ZenRecycle.Tests;

public class GroundTests : Play
{
	private const string Destroyed = "$caption_destroyed";

	/// <summary>
	/// This runs after Play's constructor has built the new world, so each test starts with the
	/// setting true.
	/// </summary>
	public GroundTests() => Do("set Trash.Destroy - On Ground=true");

	[Fact]
	public void HeldAltDestroysDroppedTrashOneAtATime()
	{
		Do("set Trash.Destruction Rule - On Ground=Everything", "drop Wood 5", "drop Resin 3");
		// Resin, dropped last, is destroyed alone by the first smash, and the Wood only by the
		// next.
		var held = Do("smash");
		Assert.Contains("[TopLeft] $item_resin $caption_destroyed x3", held);
		Assert.DoesNotContain("$item_wood", held);
		Assert.Contains("[TopLeft] $item_wood $caption_destroyed x5", Do("smash"));
	}

	[Fact]
	public void OffLeavesTheGamesOwnAltInteractAndHover()
	{
		// With the setting off, smash falls through to the game's pickup, which prints the added
		// message.
		Do("set Trash.Destroy - On Ground=false", "drop Wood 5");
		Assert.DoesNotContain("$prompt_destroy", Do("hover ground"));
		Assert.Contains("[TopLeft] $msg_added $item_wood x5", Do("smash"));
	}

	/// <summary>
	/// Each row gives the rule, the item dropped and the text smash must print: the destroyed
	/// caption, the refusal message or a confirmation popup.
	/// </summary>
	[Theory]
	[InlineData("Everything", "SwordBronze", Destroyed)]
	[InlineData("ProtectImportant", "Wood", Destroyed)]
	[InlineData("ProtectImportant", "SwordBronze", "$msg_cantremovenow")]
	[InlineData("ProtectImportant", "TrophyDeer", "$msg_cantremovenow")]
	[InlineData("ProtectImportantAskOther", "Wood", "[Popup] $prompt_destroy? $item_wood")]
	[InlineData("ProtectImportantAskOther", "Bronze", "$msg_cantremovenow")]
	[InlineData("AskImportant", "Wood", Destroyed)]
	[InlineData("AskImportant", "SwordBronze", "[Popup]")]
	[InlineData("AskEverything", "Wood", "[Popup]")]
	public void DestructionRuleDecides(string rule, string item, string shown)
	{
		Do("set Trash.Destruction Rule - On Ground=" + rule, "drop " + item);
		Assert.Contains(shown, Do("smash"));
	}

	[Fact]
	public void ConfirmationAndAdminRules()
	{
		// Under the default rule Wood needs confirmation: answering no keeps it, and yes destroys
		// it.
		Do("drop Wood 2");
		Assert.DoesNotContain(Destroyed, Do("smash", "no"));
		Assert.Contains(Destroyed, Do("smash", "yes"));

		// God mode alone does not lift ProtectImportant for a weapon, but alt on does.
		Do("set Trash.Destruction Rule - On Ground=ProtectImportant", "drop SwordBronze", "god on");
		Assert.Contains("$msg_cantremovenow", Do("smash"));
		Assert.Contains(Destroyed, Do("alt on", "smash"));

		// Under AdminOnly a non-admin smash prints nothing at all.
		Do("set Trash.Destruction Rule - On Ground=AdminOnly", "drop Wood", "god off");
		Assert.Equal("", Do("smash"));
		Assert.Contains(Destroyed, Do("god on", "smash"));
	}

	[Fact]
	public void RefusesWhatIsNotTheirsToSmash()
	{
		// An item spawned rather than dropped prints nothing, even under Everything.
		Do("set Trash.Destruction Rule - On Ground=Everything", "spawn Wood");
		Assert.Equal("", Do("smash"));

		Do("drop DragonEgg");
		Assert.Contains("Can not destroy quest items", Do("smash"));
		Assert.Contains(Destroyed, Do("god on", "smash"));

		// A drop inside a ward is left alone for a non-admin.
		Do("ward on", "drop Resin", "god off");
		Assert.Equal("", Do("smash"));
		Assert.Contains(Destroyed, Do("god on", "smash"));

		// A caught fish is destroyed too, through the Fish interact.
		Do("god off", "ward off", "fish");
		Assert.Contains("$item_fish1 $caption_destroyed", Do("smash"));
	}

	[Fact]
	public void HoverShowsThePromptUnderTheSameRules()
	{
		Do("drop SwordBronze");
		// The protected sword shows the prompt struck through under the default rule, and plain
		// under AskImportant.
		Assert.Contains("<s>$prompt_destroy ($ui_hold)</s>", Do("hover ground"));
		Do("set Trash.Destruction Rule - On Ground=AskImportant");
		Assert.Contains("] $prompt_destroy ($ui_hold)", Do("hover ground"));
		Do("set Trash.Destruction Rule - On Ground=AdminOnly");
		Assert.DoesNotContain("$prompt_destroy", Do("hover ground"));
		Assert.Contains("$prompt_destroy", Do("god on", "hover ground"));
		// A spawned item shows no prompt, even in god mode.
		Assert.DoesNotContain("$prompt_destroy", Do("spawn Wood", "hover ground"));
	}
}
