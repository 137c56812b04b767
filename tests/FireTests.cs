/*
 * Each test plays typed commands against a fresh world to check trash burning in fires. Trash put
 * into a listed, burning fire is burned over time rather than on close. The alt hint and the trash
 * window appear only on such a fire and are subject to the destruction rule. Burning stalls while
 * the fire is out.
 */
using Xunit;

namespace ZenRecycle.Tests;

public class FireTests : Play
{
	private const string AltHint = "$prop_eldersummoningbowl_use";

	[Fact]
	public void BurnsTrashInAListedFire()
	{
		Assert.Contains("[Center] $se_burning_name ...", Do("open bonfire", "put bonfire Wood 10", "put bonfire Resin 5", "close"));
		// Resin x5 is still in its slot 4.5 seconds after closing, and all of it is gone after 6
		// more seconds, so burning takes time.
		Assert.Contains("[1,0] Resin x5", Do("wait 4.5", "open bonfire", "show bonfire", "close"));
		Assert.Contains("(empty)", Do("wait 6", "open bonfire", "show bonfire"));
	}

	[Fact]
	public void AltHintAndWindowOnlyOnABurningListedFire()
	{
		// The default list names fire_pit_iron but not fire_pit, so only the first shows the hint,
		// and the second opens the game's own add-fuel message.
		Assert.Contains(AltHint, Do("hover fire_pit_iron"));
		Assert.DoesNotContain(AltHint, Do("hover fire_pit"));
		Assert.Contains("$msg_fireadding", Do("open fire_pit"));

		// Fuel 0 puts the bonfire out, so although it is listed it loses the hint and the window.
		Do("fuel bonfire 0");
		Assert.DoesNotContain(AltHint, Do("hover bonfire"));
		Assert.Contains("$msg_fireadding", Do("open bonfire"));

		// An empty list removes even fire_pit_iron.
		Do("set Trash.Destroy - In Fires=");
		Assert.DoesNotContain(AltHint, Do("hover fire_pit_iron"));
		Assert.Contains("$msg_fireadding", Do("open fire_pit_iron"));
	}

	[Fact]
	public void DestructionRuleGuardsTheWindow()
	{
		// EndsWith pins the order: under the default rule the weapon, the ingot and the trophy are
		// refused, while Wood goes in.
		Assert.EndsWith("Refused: SwordBronze\nRefused: Bronze\nRefused: TrophyDeer\nPut Wood x1 into bonfire\n",
			Do("open bonfire", "put bonfire SwordBronze", "put bonfire Bronze", "put bonfire TrophyDeer", "put bonfire Wood"));
		Assert.Contains("Put SwordBronze", Do("close", "set Trash.Destruction Rule - In Fire=Everything", "open bonfire", "put bonfire SwordBronze"));

		// AdminOnly hides the hint and the window until god mode is on.
		Do("close", "set Trash.Destruction Rule - In Fire=AdminOnly");
		Assert.DoesNotContain(AltHint, Do("hover bonfire"));
		Assert.Contains("$msg_fireadding", Do("open bonfire"));
		Assert.Contains("opened on bonfire", Do("god on", "open bonfire"));
	}

	[Fact]
	public void BurnWaitsForTheFireToBurnAgain()
	{
		// Wood left for 10 seconds in an unfuelled bonfire survives, and relighting alone burns
		// nothing at once.
		Do("open bonfire", "put bonfire Wood 10", "close", "fuel bonfire 0", "wait 10", "fuel bonfire 2");
		Assert.Contains("Wood x10", Do("open bonfire", "show bonfire", "close"));

		// Half a second of burning after the next relight empties it.
		Do("fuel bonfire 0", "wait 10", "fuel bonfire 2", "wait 0.5");
		Assert.Contains("(empty)", Do("open bonfire", "show bonfire"));
	}
}
