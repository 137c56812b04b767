/*
 * Each test checks that the obliterator's button turns its contents into recipe ingredients.
 * Ingots melt through a configurable map, and output follows recipe amount, quality level and the
 * recycle percent. Items that may not be recycled are destroyed into coal, coal is dropped when no
 * slot is free, and a per-use item cost is charged. Press queues put commands before press and
 * show, so the printed inventory comes last in its output.
 */
using Xunit;

namespace ZenRecycle.Tests;

public class ObliteratorTests : Play
{
	/// <summary>Puts the items ("name amount quality") into the obliterator, presses its button and shows it.</summary>
	private static string Press(params string[] items) =>
		Do([.. System.Array.ConvertAll(items, item => "put obliterator " + item), "press", "show obliterator"]);

	[Fact]
	public void RecyclesThroughTheButton()
	{
		var shown = Press("SwordBronze 1 2", "Thunderstone");
		// The slice from the last [0,0] keeps only the inventory shown after the press, and the
		// alternation accepts either ingredient in the first slot.
		Assert.Matches(@"\[0,0\] (BronzeScrap x12|Wood x2)\n\[1,0\] Coal x2\n$", shown[shown.LastIndexOf("[0,0]")..]);
	}

	[Fact]
	public void MeltsIngotsByTheConversionMap()
	{
		Assert.Contains("[0,0] BronzeScrap x10", Press("Bronze 10", "Thunderstone"));

		// Ten Bronze at 34% and 67% come out as TinOre x3 and CopperOre x7, from 3.4 and 6.7.
		Do("set Recycle.Melt Conversion=Bronze:TinOre%34|CopperOre%67");
		Assert.Matches(@"\] (TinOre x3|CopperOre x7)\n", Press("Bronze 10", "Thunderstone"));

		// The map change persists, so a new world resets it before the next case.
		NewWorld();
		Do("set Recycle.Melt Conversion=Bronze:Nothing");
		var run = Press("Bronze 10", "Thunderstone");
		Assert.Contains("[Error  :ZenRecycle] Nothing is not in the ObjectDB", run);
		// ten for the Bronze, then one a stack that the machine leaves
		Assert.Contains("[0,0] Coal x12\n", run);
	}

	[Fact]
	public void SumsQualityLevelsPercentAndRecipeOutput()
	{
		// Twenty ArrowWood give Wood x8 and ten give Wood x4.
		Assert.Contains("[0,0] Wood x8\n", Press("ArrowWood 20", "Thunderstone"));
		Assert.Contains("] Wood x4\n", Press("ArrowWood 10", "Thunderstone"));

		// At 0.5 the same sword gives half of the first test's output: BronzeScrap 12 becomes 6,
		// and Wood 2 becomes 1.
		Do("set Recycle.Recycle Percent=0.5");
		Assert.Matches(@"\] (BronzeScrap x6|Wood x1)\n", Press("SwordBronze 1 2", "Thunderstone"));
	}

	[Fact]
	public void DestroysWhatMayNotBeRecycled()
	{
		Do("set Recycle.No Recycle - Items=Wood");
		// None of these items is recycled, and only Coal x5 is left.
		Assert.EndsWith("[0,0] Coal x5\n", Press("QueensJam 4", "BronzeNails 10", "Resin 5", "Wood 10", "Thunderstone"));

		// With this rule off, ten BronzeNails recycle into one BronzeScrap.
		Do("set Recycle.No Recycle - Single Ingredient No Teleport=false");
		Assert.Contains("] BronzeScrap x1\n", Press("BronzeNails 10", "Thunderstone"));
	}

	[Fact]
	public void DropsTheCoalWhenTheMachineIsFull()
	{
		// An empty requirement lets the press work without a Thunderstone, so six stacks fill the
		// machine.
		Do("set Recycle.Items Required Per Use=");
		var run = Press("Bronze 2", "Tin 2", "Iron 2", "Silver 2", "Gold 2", "Copper 2");
		Assert.Contains("No extra slots available, truncating coal", run);
		Assert.DoesNotContain("Coal", run);
		Assert.Contains("[2,1] CopperOre x2", run);

		// five Coal in stacks of two need three slots, and one is free
		NewWorld();
		Do("set Recycle.Items Required Per Use=");
		// This lowers Coal's stack size in the new world's ObjectDB.
		ObjectDB.instance.GetItemPrefab("Coal").GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize = 2;
		Assert.Contains("truncating coal", Press("Bronze 2", "Tin 2", "Iron 2", "Silver 2", "Gold 2"));
	}

	[Fact]
	public void NeedsTheItemsRequiredPerUse()
	{
		// Without a Thunderstone the press shows the missing requirement and leaves the Bronze in
		// place.
		var run = Press("Bronze 10");
		Assert.Contains("[Center] $msg_missingrequirement $item_thunderstone\n", run);
		Assert.Contains("[0,0] Bronze x10", run);

		Do("set Recycle.Items Required Per Use=Thunderstone:2");
		Assert.Contains("$msg_missingrequirement $item_thunderstone x2", Press("Thunderstone"));

		// Each bad setting logs its error and blocks the press, and the Bronze from the first
		// press stays inside.
		foreach (var (setting, error) in new[] { ("Thunderstone:0", "Invalid amount: Thunderstone 0"), ("Unobtainium:1", "Prefab not found for Unobtainium") })
		{
			Do("set Recycle.Items Required Per Use=" + setting);
			run = Press();
			Assert.Contains("[Error  :ZenRecycle] " + error, run);
			Assert.Contains("[0,0] Bronze x10", run);
		}

		Do("set Recycle.Items Required Per Use=");
		// Once the requirement is cleared, the same Bronze melts without anything being added.
		Assert.Contains("[0,0] BronzeScrap x10", Press());
	}

	[Fact]
	public void InnerContainerBorrowsTheObliteratorsPiece()
	{
		// The obliterator's inner container must hold the very Piece component of its prefab.
		var incinerator = ZNetScene.instance.m_prefabs.Find(p => p.name == "incinerator");
		Assert.Same(incinerator.GetComponent<Piece>(), incinerator.GetComponent<Incinerator>().m_container.m_piece);
	}
}
