/*
 * Registers the plugin with BepInEx, declares hard dependencies on Zen.Lib and Jotunn, and
 * requires clients to run the mod at a matching patch version. Setup hooks prefab initialisers
 * onto ConfigSync, and GetHelpInfo assembles in-game help from current config values.
 */
using BepInEx;
using Jotunn.Utils;
using System.Text;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenRecycle;

[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
[BepInDependency(Lib.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
[NetworkCompatibility(Jotunn.Utils.CompatibilityLevel.ClientMustHaveMod, VersionStrictness.Patch)]
internal class Plugin : ZenMod<Plugin>
{
	public const string PluginName = "ZenRecycle";
	public const string PluginVersion = "1.3.2";
	public const string PluginGUID = "RenvoTro." + PluginName;

	protected override void Setup()
	{
		// Both handlers rebuild prefab state from config; InitPrefabs first strips any existing
		// burn inventory, so repeated syncs do not stack components.
		ConfigSync += IncineratorPatch.InitPrefab;
		ConfigSync += DestroyInFire.InitPrefabs;
	}

	protected override void TitleScene(bool isFirstBoot) { }

	protected override void WorldStart() { }

	protected override void Shutdown() { }

	protected override HelpInfo GetHelpInfo()
	{
		var sb = new StringBuilder();

		if (Configs.RecyclePercent.Value > 0)
			sb.AppendLine(HelpInfo.Format(Configs.RecyclePercent));

		if (Configs.ItemsRequiredPerUse.Value.Count > 0)
			sb.AppendLine(HelpInfo.Format(Configs.ItemsRequiredPerUse));

		// Ground help appears when ground destruction is enabled, unless the rule is AdminOnly and
		// the local player is outside god mode.
		if (!(Configs.DestroyRuleGround.Value == Configs.DestroyOptionGround.AdminOnly && !Player.m_localPlayer.IsGodMode()) &&
			Configs.DestroyAllowGround.Value)
		{
			sb.AppendLine(HelpInfo.Format(Configs.DestroyAllowGround, multiline: false));
			if (Configs.DestroyRequireDrop.Value)
				sb.AppendLine(HelpInfo.Format(Configs.DestroyRequireDrop, multiline: false));
		}

		if (!(Configs.DestroyRuleFire.Value == Configs.DestroyOptionFire.AdminOnly && !Player.m_localPlayer.IsGodMode()) &&
			Configs.DestroyAllowFires.Value.Count > 0)
		{
			sb.AppendLine(HelpInfo.Format(Configs.DestroyAllowFires));
		}

		return new HelpInfo("Recycle", sb.ToString());
	}
}
