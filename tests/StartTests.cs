/*
 * Starts the plug-in once through the test host and checks what startup leaves behind: a config
 * file, its sections in bind order, applied Harmony patches and a class manager.
 */
using System.IO;
using System.Linq;
using RollOfTheScout;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void J1_Load_BindsConfig_WritesCfgInOrder_AppliesPatches_CreatesManager()
    {
        Host host = TestHost.Load();
        string cfg = host.CfgText();
        Assert.True(File.Exists(host.Plugin.Config.ConfigFilePath));
        Assert.EndsWith("com.zenredor.RollOfTheScout.cfg", host.Plugin.Config.ConfigFilePath);
        // IndexOf gives -1 for an absent header, so the chained comparison also proves all three
        // exist.
        int general = cfg.IndexOf("[通用]"), explorer = cfg.IndexOf("[先驱]"), perk = cfg.IndexOf("[词条]");
        Assert.True(general >= 0 && general < explorer && explorer < perk);
        Assert.True(host.Logged("已应用"));
        Assert.NotEmpty(Plugin.HarmonyInstance.GetPatchedMethods());
        Assert.NotNull(HostClassManager.Instance);
    }
}
