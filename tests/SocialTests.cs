/*
 * Plays the multiplayer scene end to end through a Host helper. Peer applies another player's
 * actions (join, move, talk, damage, die, leave), Click and Type work the UI by path, and
 * RunFrames advances time. Show renders the scene and UI as text lines for the asserts to search.
 * The checks also read the World's fields directly. The frame counts fit 60 frames a second: a 5 s
 * bubble still shows at 270 frames and is gone at 300.
 */
using DG.Tweening;
using KBEngine;
using UnityEngine;
using Xunit;

public class SocialTests
{
    [Fact]
    public void PeerAppearsGlidesActsAndLeaves()
    {
        Host host = new Host("Alice");
        host.Peer("Bob", "join", "");
        // A joining peer appears at (-3, 1.3) with speed 5, no action, facing right and alive.
        Assert.Contains("other Bob: (-3.00, 1.30, 0.00) speed 5 none facing right alive", host.Show());
        OtherPlayerEntity bob = Assert.Single(host.world.othersEntity.Values);

        // It glides: 60% of the way each frame, not a jump to the spot.
        host.Peer("Bob", "move", "0 1.3");
        host.RunFrames(1);
        // One frame covers 60% of the 3 units toward x 0: -3 + 1.8 = -1.2.
        Assert.Contains("other Bob: (-1.20, 1.30, 0.00) speed 5 none facing right", host.Show());
        host.RunFrames(20);
        // After 21 frames only 0.4 to the 21st power of the gap remains, well under 0.005.
        Assert.Equal(0f, bob.gameObject.transform.position.x, 2);
        host.Peer("Bob", "move", "-2 1.3");
        host.RunFrames(1);
        // From 0 toward -2, one frame reaches -1.2 and the peer turns left.
        Assert.Contains("other Bob: (-1.20, 1.30, 0.00) speed 5 none facing left", host.Show());
        host.Peer("Bob", "move", "1 1.3");
        host.RunFrames(1);
        Assert.Contains("facing right", host.Show());

        host.Peer("Bob", "jump", "");
        Assert.Contains(" jump facing right alive", host.Show());
        host.Peer("Bob", "fall", "");
        Assert.Contains(" fall facing right alive", host.Show());
        host.Peer("Bob", "die", "");
        // Dying turns the last word to dead; restart brings back idle and alive.
        Assert.Contains(" die facing right dead", host.Show());
        host.Peer("Bob", "restart", "");
        Assert.Contains(" idle facing right alive", host.Show());

        host.Peer("Bob", "leave", "");
        Assert.DoesNotContain("other Bob", host.Show());
        Assert.Empty(host.world.othersEntity);
        // The destroyed object compares equal to null.
        Assert.True(bob.gameObject == null);
    }

    [Fact]
    public void PeerShotsNeverReportDamageAndStopWhenItDies()
    {
        Host host = new Host("Alice");
        // Fixes the random sequence for the shots that follow.
        UnityEngine.Random.InitState(1);
        // The player stops firing, so every shot below is the peer's.
        host.world.playerEntity.TouchedToDeath();
        host.Peer("Bob", "join", "");
        // One more counted hit would report damage.
        host.world.hitBossCnt = 99;
        Transform boss = host.world.bossEntity.go.transform;
        // Stops the boss's tweens so it stays put while Bob is placed beside it.
        boss.DOKill();
        host.server.PeerMove(host.peers["Bob"], boss.position.x - 0.6f, boss.position.y);
        host.RunFrames(60);
        // Still 99 although the boss lost more than 10 hp, so none of Bob's hits was counted.
        Assert.Equal(99, host.world.hitBossCnt);
        Assert.True(host.world.bossEntity.hp.Num < 490);
        Avatar me = host.world.playerEntity.avatar;
        // The local avatar's damage, and its record of the boss's hp at 500, are untouched.
        Assert.Equal(0ul, me.damage.Num);
        Assert.Equal(500ul, me.bossList.values[0].hp);

        host.Peer("Bob", "die", "");
        // Five frames let shots already in flight land before the hp is read.
        host.RunFrames(5);
        ulong hp = host.world.bossEntity.hp.Num;
        host.RunFrames(60);
        Assert.Equal(hp, host.world.bossEntity.hp.Num);
    }

    [Fact]
    public void ChatSendsTheTextAndShowsOneBubbleForFiveSeconds()
    {
        Host host = new Host("Alice");
        UnityEngine.Random.InitState(1);
        host.Peer("Bob", "join", "");
        Transform pops = host.world.poptalkRoot.transform;
        // TestLog captures the log, so the text sent to the server can be checked.
        using (TestLog log = new TestLog())
        {
            Assert.True(host.Click("UIRoot/chatbtn"));
            Assert.True(host.world.chatPanel.gameObject.activeSelf);
            // An empty text sends nothing and leaves the chat open.
            Assert.True(host.Click("UIRoot/ChatUI/confirmBtn"));
            Assert.DoesNotContain("server: talk", log.Text);
            Assert.True(host.world.chatPanel.gameObject.activeSelf);

            host.Type("hello");
            Assert.True(host.Click("UIRoot/ChatUI/confirmBtn"));
            Assert.Contains("server: talk(hello)", log.Text);
            // Sending closes the chat and shows the bubble.
            Assert.False(host.world.chatPanel.gameObject.activeSelf);
            Assert.Contains("UIRoot/TalkPop/talktmp(Clone)/Text: hello", host.Show());

            // A second text goes to the server, but no second bubble while one shows.
            host.Click("UIRoot/chatbtn");
            host.Type("again");
            host.Click("UIRoot/ChatUI/confirmBtn");
            Assert.Contains("server: talk(again)", log.Text);
            // Still one bubble: the second text reached only the server.
            Assert.Equal(1, pops.childCount);
            Assert.DoesNotContain("Text: again", host.Show());
        }
        // At 270 frames, 4.5 s, the first bubble still shows; 30 more make 5 s, and it is gone
        // with isTalking cleared.
        host.RunFrames(270);
        Assert.Contains("talktmp(Clone)/Text: hello", host.Show());
        host.RunFrames(30);
        Assert.DoesNotContain("talktmp(Clone)", host.Show());
        Assert.False(host.world.playerEntity.isTalking);
        host.Click("UIRoot/chatbtn");
        host.Type("back");
        host.Click("UIRoot/ChatUI/confirmBtn");
        Assert.Contains("talktmp(Clone)/Text: back", host.Show());
        // Lets the "back" bubble expire before the peer talks.
        host.RunFrames(300);

        // A peer's talk: a bubble above and right of that peer, following it, for 5 s.
        host.Peer("Bob", "talk", "hi there");
        Assert.Contains("UIRoot/TalkPop/talktmp(Clone)/Text: hi there", host.Show());
        Transform pop = Assert.Single(host.world.othersEntity.Values).popTalk.transform;
        Assert.Equal(-391.67f, pop.localPosition.x, 1);
        Assert.Equal(100f, pop.localPosition.y, 1);
        host.Peer("Bob", "move", "-2.25 1.3");
        host.RunFrames(30);
        // Moving 0.75 right shifts the bubble 125 UI units after 30 frames of gliding, about
        // 166.67 per world unit, so it follows Bob.
        Assert.Equal(-266.67f, pop.localPosition.x, 1);
        host.RunFrames(240);
        Assert.Contains("Text: hi there", host.Show());
        // At 30 + 240 = 270 frames the bubble still shows; at 300, five seconds, it is removed and
        // Bob's isTalking is false.
        host.RunFrames(30);
        Assert.Equal(0, pops.childCount);
        Assert.False(Assert.Single(host.world.othersEntity.Values).isTalking);
    }

    [Fact]
    public void RankBoardShowsThreeBoardsPageByPage()
    {
        Host host = new Host("Alice");
        foreach (string name in new[] { "B", "C", "D", "E", "F", "G" })
        {
            host.Peer(name, "join", "");
        }
        // B and C report damage and D dies twice. With Alice's death below, board 3 has D on 2 and
        // Alice on 1.
        host.Peer("B", "damage", "50");
        host.Peer("C", "damage", "30");
        host.Peer("D", "die", "");
        host.Peer("D", "die", "");
        host.world.playerEntity.TouchedToDeath();
        host.RunFrames(1);
        World w = host.world;
        string board = "UIRoot/RankUI/BG/contentbg/";

        Assert.True(host.Click("UIRoot/Rank"));
        string screen = host.Show();
        Assert.Contains(board + "1/Scroll/grid/Cell0/rank: 1", screen);
        Assert.Contains(board + "1/Scroll/grid/Cell0/name: B", screen);
        // Board 1 ranks B first with 62 and C second with 37; Alice, at 0, is third.
        Assert.Contains(board + "1/Scroll/grid/Cell0/value: 62", screen);
        Assert.Contains(board + "1/Scroll/grid/Cell1/value: 37", screen);
        Assert.Contains(board + "1/Scroll/grid/Cell4/rank: 5", screen);
        Assert.Contains(board + "1/myrank: 我的排名:3", screen);
        Assert.Contains(board + "1/myvalue: 0", screen);
        // Seven players at five a page make two pages.
        Assert.Contains("UIRoot/RankUI/BG/Text: 1/2", screen);

        // Nothing before the first page.
        host.Click("UIRoot/RankUI/leftbtn");
        Assert.Equal(1, w.tmpPage);
        Assert.Contains("UIRoot/RankUI/BG/Text: 1/2", host.Show());
        host.Click("UIRoot/RankUI/rightbtn");
        screen = host.Show();
        // Page 2 holds only ranks 6 and 7, so no third cell is shown.
        Assert.Contains(board + "1/Scroll/grid/Cell0/rank: 6", screen);
        Assert.Contains(board + "1/Scroll/grid/Cell1/name: G", screen);
        Assert.DoesNotContain("Cell2", screen);
        Assert.Contains("UIRoot/RankUI/BG/Text: 2/2", screen);
        // Nothing past the last page.
        host.Click("UIRoot/RankUI/rightbtn");
        Assert.Equal(2, w.tmpPage);
        host.Click("UIRoot/RankUI/leftbtn");
        Assert.Contains(board + "1/Scroll/grid/Cell0/name: B", host.Show());

        host.Click("UIRoot/RankUI/BG/btn2");
        // The chosen tab shows its light child and hides dark; the other tabs show dark.
        Assert.True(w.damRankBtn.transform.Find("light").gameObject.activeSelf);
        Assert.False(w.damRankBtn.transform.Find("dark").gameObject.activeSelf);
        Assert.False(w.techRankBtn.transform.Find("light").gameObject.activeSelf);
        Assert.True(w.techRankBtn.transform.Find("dark").gameObject.activeSelf);
        screen = host.Show();
        // Only the chosen board's content is rendered.
        Assert.DoesNotContain(board + "1/", screen);
        Assert.Contains(board + "2/Scroll/grid/Cell0/value: 50", screen);
        Assert.Contains(board + "2/myrank: 我的排名:3", screen);

        host.Click("UIRoot/RankUI/BG/btn3");
        Assert.True(w.dieRankBtn.transform.Find("light").gameObject.activeSelf);
        Assert.False(w.damRankBtn.transform.Find("light").gameObject.activeSelf);
        screen = host.Show();
        Assert.DoesNotContain(board + "2/", screen);
        Assert.Contains(board + "3/Scroll/grid/Cell0/name: D", screen);
        Assert.Contains(board + "3/Scroll/grid/Cell0/value: 2", screen);
        // On deaths, D has 2 and Alice 1, so Alice is second.
        Assert.Contains(board + "3/myrank: 我的排名:2", screen);
        Assert.Contains(board + "3/myvalue: 1", screen);
        // The arrows page the board on show.
        host.Click("UIRoot/RankUI/rightbtn");
        // tmpPage was back at 1, so the arrow takes this board to page 2, starting at rank 6.
        Assert.Contains(board + "3/Scroll/grid/Cell0/rank: 6", host.Show());

        host.Click("UIRoot/RankUI/BG/btn1");
        Assert.True(w.techRankBtn.transform.Find("light").gameObject.activeSelf);
        Assert.Contains(board + "1/Scroll/grid/Cell0/name: B", host.Show());
        Assert.True(host.Click("UIRoot/RankUI/closebtn"));
        Assert.DoesNotContain("RankUI", host.Show());
        Assert.False(w.rankPanel.activeSelf);
    }

    [Fact]
    public void OnlineCountFollowsPeersAcrossStages()
    {
        Host host = new Host("Alice");
        host.Peer("Bob", "join", "");
        // The count includes the local player: Alice and Bob make 2.
        Assert.Contains("UIRoot/OnlineNum: 当前在线:2", host.Show());
        host.Peer("Carl", "join", "");
        Assert.Contains("UIRoot/OnlineNum: 当前在线:3", host.Show());

        // On another stage the peers left behind vanish but still count.
        ((Avatar)KBEngineApp.app.player()).EnterSpace(3);
        host.RunFrames(1);
        string screen = host.Show();
        Assert.Contains("UIRoot/CurStage: 当前关卡:3", screen);
        Assert.DoesNotContain("other ", screen);
        Assert.Contains("UIRoot/OnlineNum: 当前在线:3", screen);
        host.Peer("Dan", "join", "");
        screen = host.Show();
        // A peer joining now appears on the new stage at the usual start.
        Assert.Contains("other Dan: (-3.00, 1.30, 0.00)", screen);
        Assert.Contains("UIRoot/OnlineNum: 当前在线:4", screen);
        host.Peer("Bob", "leave", "");
        screen = host.Show();
        // Bob leaves from the old stage and the count drops, though he was not shown.
        Assert.Contains("UIRoot/OnlineNum: 当前在线:3", screen);
        Assert.Contains("other Dan", screen);
        host.Peer("Dan", "leave", "");
        Assert.Contains("UIRoot/OnlineNum: 当前在线:2", host.Show());
        // Only Carl is left; he is counted but is not an entity on this stage.
        Assert.Empty(host.world.othersEntity);
    }
}
