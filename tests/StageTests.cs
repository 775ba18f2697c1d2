/*
 * Drives the whole game through the Host harness one frame at a time and checks the player's
 * walking, jumping and shooting, the boss's waypoints, skills and hit points, death and restart,
 * and the gate to the next stage. Each test builds a fresh Host and reads state from host.world.
 * It plays other players' server messages with host.Peer and reads the calls sent to the server
 * from console text captured by TestLog. Seed steers the next random roll so a chosen waypoint or
 * skill comes up. StillBoss stops the boss's tweens first, so the boss stays where the test puts
 * it.
 */
using System.Collections.Generic;
using DG.Tweening;
using KBEngine;
using UnityEngine;
using Xunit;

public class StageTests
{
    /// <summary>
    /// Handler registered by method name for the game's updatePlayer event; it counts the calls and
    /// keeps only the space and x of the latest one, ignoring y, z and yaw.
    /// </summary>
    public class ServerProbe
    {
        public int updates;
        public uint space;
        public float x;

        public void updatePlayer(uint space, float x, float y, float z, float yaw)
        {
            updates++;
            this.space = space;
            this.x = x;
        }
    }

    // Seeds the engine's Random so that its next Range(min, max) gives wanted.
    static void Seed(int wanted, int min, int max)
    {
        // Tries seeds 0, 1, 2 and so on until a fresh state's first Range(min, max) equals wanted.
        // Integer Range excludes max, so Seed(5, 0, 6) looks for 5 among 0 to 5; a wanted value
        // outside [min, max) would loop forever.
        for (int seed = 0; ; seed++)
        {
            UnityEngine.Random.InitState(seed);
            if (UnityEngine.Random.Range(min, max) == wanted)
            {
                // The probe draw used up the value, so the state is reset to the same seed. Only
                // the very next draw is steered, so the code under test must make its Range(min,
                // max) call before any other random draw.
                UnityEngine.Random.InitState(seed);
                return;
            }
        }
    }

    static int Playing(string clip)
    {
        // Counts each entry equal to clip in the list of sounds the harness recorded, so a clip
        // started twice counts 2.
        return Host.Sounds().FindAll(s => s == clip).Count;
    }

    static BossEntity StillBoss(Host host)
    {
        // Stops every DOTween tween on the boss's transform and renderer, so later frames leave
        // its position where the test puts it. It returns the boss current at the call, so after a
        // stage change it must be called again for the new boss.
        BossEntity boss = host.world.bossEntity;
        boss.go.transform.DOKill();
        boss.render.DOKill();
        return boss;
    }

    [Fact]
    public void StickWalksThePlayerAndItsPositionGoesToTheServer()
    {
        Host host = new Host("Alice");
        PlayerEntity player = host.world.playerEntity;
        ServerProbe probe = new ServerProbe();
        KBEngine.Event.registerIn("updatePlayer", probe, "updatePlayer");

        host.Stick(1, 30);
        // The player starts at x -3 and each of the 30 frames adds horizontalSpeed; a speed of
        // 0.05 would give -1.5. The last argument is the number of decimal places compared.
        Assert.Equal(-3f + 30 * player.horizontalSpeed, player.gameObject.transform.position.x, 3);
        Assert.Equal("walk", Host.Animation(player.animator));
        Assert.False(player.render.flipX);
        // Thirty frames of input give 31 reports, and the last report's x matches the transform,
        // so the probe holds the position after the final frame.
        Assert.Equal(31, probe.updates);
        Assert.Equal(1u, probe.space);
        Assert.Equal(player.gameObject.transform.position.x, probe.x);

        host.Stick(-1, 5);
        Assert.True(player.render.flipX);

        // Out of the camera's view the player is put back, and lands on the floor again.
        player.gameObject.transform.position = new Vector3(-5f, 1.3f, 0f);
        host.RunFrames(1);
        // Unity's Vector3 == compares within a small tolerance; one frame after being moved
        // outside the view to x -5, the player is reset to (1, 1, 1).
        Assert.True(player.gameObject.transform.position == Vector3.one);
        host.RunFrames(30);
        // Thirty more frames bring y back to 1.3, the floor height every test here starts from.
        Assert.Equal(1.3f, player.gameObject.transform.position.y, 3);
    }

    [Fact]
    public void JumpLiftsThePlayerOnceAndItLandsBack()
    {
        Host host = new Host("Alice");
        PlayerEntity player = host.world.playerEntity;
        using (TestLog log = new TestLog())
        {
            host.Jump();
            // The button's release ends the jump: one press, one jump.
            Assert.Equal(1, Playing("sounds/jump"));
            HashSet<string> clips = new HashSet<string>();
            float top = 0f;
            // Samples 90 frames after the press, keeping the highest y reached and each animation
            // state seen.
            for (int i = 0; i < 90; i++)
            {
                host.RunFrames(1);
                top = Mathf.Max(top, player.gameObject.transform.position.y);
                clips.Add(Host.Animation(player.animator));
            }
            // From the floor at 1.3 the apex must lie between 2 and 3.5, and by the last frame the
            // player is back at 1.3.
            Assert.InRange(top, 2f, 3.5f);
            Assert.Equal(1.3f, player.gameObject.transform.position.y, 3);
            Assert.Contains("jump", clips);
            Assert.Contains("fall", clips);
            // jumpUp must be logged and must not come after fallDown. InRange(up, 0, fall) fails
            // when jumpUp is missing (-1), and also when fallDown is missing, since its index is
            // then -1 too.
            int up = log.Text.IndexOf("server: jumpUp()");
            Assert.InRange(up, 0, log.Text.IndexOf("server: fallDown()"));
        }
    }

    [Fact]
    public void PlayerFiresFromThePoolTowardItsSide()
    {
        Host host = new Host("Alice");
        List<BulletEntity> pool = host.world.bulletPools;
        // Thirty frames with no input fire 5 to 7 bullets, one every 5 frames as the counter-wrap
        // test checks. The player starts facing right, so all of them fly right at the floor
        // height 1.3.
        host.RunFrames(30);
        List<BulletEntity> flying = pool.FindAll(b => b.isInUse);
        Assert.InRange(flying.Count, 5, 7);
        Assert.All(flying, b => Assert.True(b.Diretion == Vector3.right && b.go.transform.position.y == 1.3f));

        // Bullets move on every third frame only.
        BulletEntity bullet = flying[0];
        int moves = 0;
        // Over three consecutive frames exactly one step of 0.15 must occur.
        for (int i = 0; i < 3; i++)
        {
            float x = bullet.go.transform.position.x;
            host.RunFrames(1);
            if (bullet.go.transform.position.x != x)
            {
                moves++;
                Assert.Equal(0.15f, bullet.go.transform.position.x - x, 3);
            }
        }
        Assert.Equal(1, moves);

        host.Stick(-1, 10);
        // Contains needs just one bullet in use flying left after the player turns.
        Assert.Contains(pool, b => b.isInUse && b.Diretion == Vector3.left);

        // At the stage's edge a bullet goes back to the pool.
        bullet.go.transform.position = new Vector3(3.6f, 1.3f, 0f);
        // Three frames make sure one bullet step happens from x 3.6; that step returns the bullet,
        // so isInUse goes false and the bullet is parked at (100, 100, 0).
        host.RunFrames(3);
        Assert.False(bullet.isInUse);
        Assert.True(bullet.go.transform.position == new Vector3(100f, 100f, 0f));
    }

    [Fact]
    public void ShotsAndBulletStepsKeepTheirRhythmAcrossTheCounterWrap()
    {
        Host host = new Host("Alice");
        StillBoss(host);
        List<BulletEntity> pool = host.world.bulletPools;
        // 2980 frames of warm-up make the 40 watched frames run from 2980 to 3020.
        host.RunFrames(2980);
        List<int> shots = new List<int>();
        List<int> steps = new List<int>();
        for (int frame = 0; frame < 40; frame++)
        {
            List<BulletEntity> flying = pool.FindAll(b => b.isInUse);
            List<float> xs = flying.ConvertAll(b => b.go.transform.position.x);
            // BirthPos is cleared on every bullet before the frame; any bullet whose BirthPos is
            // no longer zero afterwards was fired in that frame.
            pool.ForEach(b => b.BirthPos = Vector3.zero);
            host.RunFrames(1);
            if (pool.Exists(b => b.BirthPos != Vector3.zero))
            {
                shots.Add(frame);
            }
            // A step frame is one where some bullet that was flying before and is still in use has
            // a new x; break records the frame once, however many bullets moved.
            for (int i = 0; i < flying.Count; i++)
            {
                if (flying[i].isInUse && flying[i].go.transform.position.x != xs[i])
                {
                    steps.Add(frame);
                    break;
                }
            }
        }
        // Forty frames hold 8 shots 5 apart and 13 or 14 steps 3 apart; the minimums of 7 and 12
        // leave room for where the first one falls.
        Assert.True(shots.Count >= 7 && steps.Count >= 12);
        for (int i = 1; i < shots.Count; i++)
        {
            // Any other gap fails, such as shots at frames 17 and 23; the steps below must
            // likewise be exactly 3 apart.
            Assert.Equal(5, shots[i] - shots[i - 1]);
        }
        for (int i = 1; i < steps.Count; i++)
        {
            Assert.Equal(3, steps[i] - steps[i - 1]);
        }
    }

    [Fact]
    public void BossesCanPickTheirLastWaypoint()
    {
        Host host = new Host("Alice");
        BossEntity boss = StillBoss(host);
        // Range(0, 6) gives 0 to 5, so a roll of 5 is the last of six waypoints; the boss must
        // reach (2.8, 1.2, 0) within 300 frames.
        Seed(5, 0, 6);
        boss.BeginMove();
        bool reached = false;
        for (int i = 0; i < 300 && !reached; i++)
        {
            host.RunFrames(1);
            reached = boss.go.transform.position == new Vector3(2.8f, 1.2f, 0f);
        }
        Assert.True(reached);

        ((Avatar)KBEngineApp.app.player()).EnterSpace(2);
        host.RunFrames(2);
        boss = StillBoss(host);
        Seed(5, 0, 6);
        boss.OnMoveComplete();
        // For boss 2 the same roll is checked on localPosition right after OnMoveComplete, without
        // running a frame.
        Assert.True(boss.go.transform.localPosition == new Vector3(2.8f, 1.1f, 0f));
    }

    [Fact]
    public void HitsLowerTheBossAndTheServerBringsItDown()
    {
        Host host = new Host("Alice");
        BossEntity boss = StillBoss(host);
        // Placing the boss at x 0 on the floor height 1.3 puts it in the line of the player's
        // right-flying bullets.
        boss.go.transform.position = new Vector3(0f, 1.3f, 0f);
        // With the hit counter starting at 95, the fifth hit makes 100, and that sends
        // CS_DamageBoss(100, 1) to the server.
        host.world.hitBossCnt = 95;
        using (TestLog log = new TestLog())
        {
            host.RunFrames(150);
            Assert.Contains("server: CS_DamageBoss(100, 1)", log.Text);
        }
        // Hits after the server's answer keep lowering the local HP below 400, hence the range 370
        // to 399.
        ulong hp = boss.hp.Num;
        // The server's answer to the first hundred hits brings it down to 400.
        Assert.InRange(hp, 370UL, 399UL);
        // The text and the bar follow the HP: at 390 they read "390/500" and 0.78.
        Assert.Equal(hp + "/500", host.world.hpText.text);
        Assert.Equal(hp / 500f, host.world.hpBar.fillAmount, 3);

        // The server's HP is lower once another player has hit it too.
        host.Peer("Bob", "join", "");
        host.Peer("Bob", "damage", "300");
        host.RunFrames(1);
        Assert.InRange(boss.hp.Num, 90UL, 100UL);

        // More local hits than the boss has HP leave it at 0; only the server kills it.
        boss.hp.Num = 2;
        host.RunFrames(30);
        Assert.Equal("0/500", host.world.hpText.text);
        Assert.False(boss.isDead);

        // The gate is absent while the boss lives. Bob's 500 damage makes the server kill it,
        // after which its GameObject is destroyed (Unity's == null is true for it) and the gate
        // appears.
        Assert.Null(GameObject.Find("Map1(Clone)/Gate"));
        host.Peer("Bob", "damage", "500");
        host.RunFrames(1);
        Assert.True(boss.isDead);
        Assert.True(boss.go == null);
        Assert.NotNull(GameObject.Find("Map1(Clone)/Gate"));
        Assert.Equal("0/500", host.world.hpText.text);
    }

    [Fact]
    public void BossOneCastsEachOfItsFourAttacks()
    {
        Host host = new Host("Alice");
        BossEntity boss = StillBoss(host);
        Transform skills = host.world.skillRoot.transform;
        PlayerEntity player = host.world.playerEntity;

        // Rocks: five fall from y 4 to y -2 in 2 s.
        Seed(4, 0, 6);
        // Boss 1 rolls Range(0, 6) for its skill. A roll of 4 puts five rocks under root "5", 3
        // puts explosions under "4", 2 puts bursts under "3" and 1 puts fireballs under "1".
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        Assert.Equal(5, skills.Find("5").childCount);
        Assert.All(new[] { 0, 4 }, i => Assert.Equal(4f, skills.Find("5").GetChild(i).position.y));
        // BossState is set to 2 by hand; seeing 1 once the skill ends shows that skillEndCb sets
        // it back.
        boss.BossState = 2;
        host.RunFrames(125);
        Assert.Equal(0, skills.Find("5").childCount);
        Assert.Equal(1, boss.BossState);

        // Explosions: a 3 s warning, then the blast's end removes them.
        Seed(3, 0, 6);
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        Assert.InRange(skills.Find("4").childCount, 15, 24);
        boss.BossState = 2;
        // After 170 frames the explosions are still there; by 220 their blast has ended and
        // removed them.
        host.RunFrames(170);
        Assert.NotEqual(0, skills.Find("4").childCount);
        host.RunFrames(50);
        Assert.Equal(0, skills.Find("4").childCount);
        Assert.Equal(1, boss.BossState);

        // Bursts grow for 3 s, then each splits eight ways.
        Seed(2, 0, 6);
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        int bursts = skills.Find("3").childCount;
        Assert.InRange(bursts, 3, 4);
        host.RunFrames(220);
        // Each burst is replaced by eight fire clones, so 3 bursts leave 24 children; 160 frames
        // later all are gone.
        Assert.Equal(bursts * 8, skills.Find("3").childCount);
        Assert.All(new[] { 0, 1 }, i => Assert.Equal("fire(Clone)", skills.Find("3").GetChild(i).name));
        host.RunFrames(160);
        Assert.Equal(0, skills.Find("3").childCount);

        // Fireballs wait 3 s, then fly at the player and kill it.
        Seed(1, 0, 6);
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        Assert.InRange(skills.Find("1").childCount, 10, 14);
        host.RunFrames(400);
        Assert.Equal(0, skills.Find("1").childCount);
        Assert.True(player.isDead);

        // A roll of 0 or 5 casts nothing.
        Seed(0, 0, 6);
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        // Every skill root must be empty, which also needs all earlier casts to have cleared.
        for (int i = 0; i < skills.childCount; i++)
        {
            Assert.Equal(0, skills.GetChild(i).childCount);
        }
    }

    [Fact]
    public void BossTwoCastsStarRingsAndDriftingStars()
    {
        Host host = new Host("Alice");
        ((Avatar)KBEngineApp.app.player()).EnterSpace(2);
        // Boss 2's rolls below are steered with Range(1, 4): 1 and 2 cast rings, and 3 casts
        // drifting stars.
        host.RunFrames(2);
        BossEntity boss = StillBoss(host);
        Assert.Equal(2, boss.bossIndex);
        // Boss 2's skill roots 1 to 5 follow boss 1's.
        Transform skills = host.world.skillRoot.transform;
        // Child 6 of the skill root holds the rings and child 7 the drifting stars.
        Transform rings = skills.GetChild(6);
        PlayerEntity player = host.world.playerEntity;

        // Stars on eight rays turn once in 5 s, and the skill's end reaches the boss.
        Seed(1, 1, 4);
        // BossState is set to 2 before casting; the skill's end must bring it back to 1 and clear
        // the skill1 flag.
        boss.BossState = 2;
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        Transform ring = rings.GetChild(0);
        Assert.InRange(ring.childCount, 10, 29);
        Assert.True(boss.animator.GetBool("skill1"));
        host.RunFrames(150);
        // After 150 frames the ring is halfway through its turn and reads 180 degrees on z,
        // compared to whole degrees.
        Assert.Equal(180f, ring.localEulerAngles.z, 0);
        Assert.False(player.isDead);
        // Moving one star onto the player kills it on the next frame.
        ring.GetChild(0).position = player.gameObject.transform.position;
        host.RunFrames(1);
        Assert.True(player.isDead);
        host.RunFrames(160);
        Assert.Equal(0, rings.childCount);
        Assert.False(boss.animator.GetBool("skill1"));
        Assert.Equal(1, boss.BossState);

        // Stars on four rays stay on the axes.
        Seed(2, 1, 4);
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        ring = rings.GetChild(0);
        for (int i = 0; i < ring.childCount; i++)
        {
            Vector3 p = ring.GetChild(i).localPosition;
            // On four rays each star lies on an axis, so either its local x or its local y is
            // about 0.
            Assert.True(Mathf.Approximately(p.x, 0f) || Mathf.Approximately(p.y, 0f));
        }
        Assert.True(boss.animator.GetBool("skill2"));

        // Stars drift from random points.
        Seed(3, 1, 4);
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        Assert.InRange(skills.GetChild(7).childCount, 20, 29);
        Assert.True(boss.animator.GetBool("skill3"));

        // Every roll casts a skill.
        int pieces = rings.childCount + skills.GetChild(7).childCount;
        Seed(4, 1, 5);
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        Assert.True(rings.childCount + skills.GetChild(7).childCount > pieces);
    }

    [Fact]
    public void DeadPlayerRestartsWhileLivesLast()
    {
        Host host = new Host("Alice");
        BossEntity boss = StillBoss(host);
        PlayerEntity player = host.world.playerEntity;
        // Explosions live under skill root "4"; roll 3 casts them, and the first one is then moved
        // onto the player.
        Transform explosions = host.world.skillRoot.transform.Find("4");
        Seed(3, 0, 6);
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        using (TestLog log = new TestLog())
        {
            explosions.GetChild(0).position = player.gameObject.transform.position;
            host.RunFrames(1);
            // Destroying every explosion keeps them from killing the player again after the
            // restart.
            for (int i = 0; i < explosions.childCount; i++)
            {
                Object.Destroy(explosions.GetChild(i).gameObject);
            }
            Assert.True(player.isDead);
            Assert.Equal("die", Host.Animation(player.animator));
            Assert.Equal(1, Playing("sounds/die"));
            Assert.Contains("server: die()", log.Text);
            Assert.NotNull(GameObject.Find("UIRoot/RestartBtn"));

            // The dead neither walk nor shoot.
            int flying = host.world.bulletPools.FindAll(b => b.isInUse).Count;
            host.Stick(1, 20);
            Assert.Equal(-3f, player.gameObject.transform.position.x, 3);
            Assert.True(host.world.bulletPools.FindAll(b => b.isInUse).Count <= flying);

            // Click returns whether the button was found and pressed. The restart reaches the
            // server and brings the player back in the idle state.
            Assert.True(host.Click("UIRoot/RestartBtn"));
            host.RunFrames(1);
            Assert.Contains("server: restart()", log.Text);
        }
        Assert.False(player.isDead);
        Assert.Equal("idle", Host.Animation(player.animator));
        Assert.Null(GameObject.Find("UIRoot/RestartBtn"));
        // Lives start at 3 and this restart used one, so the label ends in 2.
        Assert.Equal("当前生命次数:2", host.world.curLifeTime.text);

        // With no lives left the button only points to the video.
        player.avatar.cellEntityCall.restart();
        player.avatar.cellEntityCall.restart();
        host.RunFrames(1);
        Assert.Equal("当前生命次数:0", host.world.curLifeTime.text);
        Seed(3, 0, 6);
        boss.bossSkill.StartSkill(1, boss.skillEndCb);
        explosions.GetChild(0).position = player.gameObject.transform.position;
        host.RunFrames(1);
        // With no lives left, the click leaves the player dead and shows a tip asking the player
        // to watch a video for more lives.
        Assert.True(host.Click("UIRoot/RestartBtn"));
        Assert.True(player.isDead);
        Assert.Equal("生命次数不足，请观看视频获得", GameObject.Find("UIRoot/TipTmp(Clone)/Text").GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void GateLeadsToTheNextStageOnceTheBossIsDead()
    {
        Host host = new Host("Alice");
        // Bob joins and deals all 500 damage, so the server kills the boss and the gate appears;
        // 185 frames of right stick then walk the player into it.
        host.Peer("Bob", "join", "");
        host.Peer("Bob", "damage", "500");
        host.RunFrames(1);
        host.Stick(1, 185);
        Assert.Equal("当前关卡:2", host.world.curStage.text);
        // Bob has dealt all the damage, so the player is second.
        Assert.Equal("当前伤害排行:2", host.world.curDamageRank.text);
        // Stage 1's map is unloaded and stage 2's is loaded. Its gate stays hidden while boss 2
        // lives, bgm2 has started once, and the other players' list has been emptied.
        Assert.Null(GameObject.Find("Map1(Clone)"));
        Assert.NotNull(GameObject.Find("Map2(Clone)"));
        Assert.Null(GameObject.Find("Map2(Clone)/Gate"));
        Assert.Equal(2, host.world.bossEntity.bossIndex);
        Assert.Equal(1, Playing("bgm/bgm2"));
        Assert.Empty(host.world.othersEntity);

        // A stage without a boss shows its gate at once; the last one leads back to the first.
        Avatar avatar = (Avatar)KBEngineApp.app.player();
        avatar.EnterSpace(3);
        host.RunFrames(2);
        Assert.Equal("当前关卡:3", host.world.curStage.text);
        Assert.NotNull(GameObject.Find("Map3(Clone)/Gate"));
        avatar.EnterSpace(10);
        host.RunFrames(2);
        Assert.Equal(1u, GameObject.Find("Map10(Clone)/Gate").GetComponent<Gate>().curSpaceId);
    }
}
