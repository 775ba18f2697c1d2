/*
 * Seeds Random with 1, runs 120 frames, and checks the opening HUD in host.Show's text dump: stage
 * 1, 3 lives, a full bar, the player at (-3, 1.3, 0), and a 500 HP boss.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void StartsOnStageOneAgainstTheServer()
    {
        UnityEngine.Random.InitState(1);
        Host host = new Host("Alice");
        host.RunFrames(120);
        string screen = host.Show();
        Assert.Contains("UIRoot/CurStage: 当前关卡:1", screen);
        Assert.Contains("UIRoot/lifetime: 当前生命次数:3", screen);
        Assert.Contains("UIRoot/damagerank: 当前伤害排行:", screen);
        Assert.Contains("UIRoot/OnlineNum: 当前在线:1", screen);
        Assert.Contains("UIRoot/fill/Text: 500/500", screen);
        Assert.Contains("hp bar: 1.00", screen);
        Assert.Contains("player Alice: (-3.00, 1.30, 0.00)", screen);
        Assert.Contains("boss 1: 500 HP", screen);
        Assert.Contains("bgm/bgm1", screen);

        host.RunFrames(480);
        Assert.True(host.world.bossEntity.hp.Num < 500);
        Assert.NotEqual(new UnityEngine.Vector3(2.5f, 3.6f, 0), host.world.bossEntity.go.transform.position);
    }
}
