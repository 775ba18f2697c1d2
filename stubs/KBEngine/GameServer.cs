// Stand-in for the game server: spaces 1 to 10 with their bosses and the avatars, in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KBEngine
{
    public class GameServer
    {
        class Rec
        {
            public int id;
            public string name;
            public uint space = 1;
            public Vector3 position = Spawn;
            public int lives = 3, csjLeft = 3, gdtLeft = 3;
            public ulong damage;
            public byte damagerate;
            public uint deaths;
            public uint[] ranks = new uint[3];
        }

        static readonly Vector3 Spawn = new Vector3(-3f, 1.3f, 0f);
        const byte MoveSpeed = 50;

        public KBEngineApp app;
        List<Rec> avatars = new List<Rec>();
        Rec player;
        int lastId;
        ulong[] bossHp = new ulong[11];
        ulong[] bossFullHp = new ulong[11];

        public GameServer()
        {
            bossHp[1] = bossFullHp[1] = bossHp[2] = bossFullHp[2] = 500;
        }

        public int PeerJoin(string name)
        {
            Rec r = Add(name, player != null ? player.space : 1u);
            if (Sees(r))
                Show(r);
            Online();
            return r.id;
        }

        public void PeerMove(int id, float x, float y)
        {
            Rec r = Peer(id);
            if (r == null)
                return;
            r.position = new Vector3(x, y, 0f);
            Entity e;
            if (app.entities.TryGetValue(id, out e))
                e.updatePosition(r.position);
        }

        public void PeerCall(int id, string method, params object[] args)
        {
            Rec r = Peer(id);
            if (r != null)
                Call(r, method, args);
        }

        public void PeerLeave(int id)
        {
            Rec r = Peer(id);
            if (r == null)
                return;
            avatars.Remove(r);
            Hide(r);
            Online();
        }

        internal void Login(string name)
        {
            if (player != null)
                return;
            player = Add(name, 1);
            app.entity_id = player.id;
            app.entity_type = "Avatar";
            app.entity_uuid = 1000UL + (ulong)player.id;
            Avatar me = (Avatar)app.createEntity(player.id, "Avatar");
            me.name = name;
            me.moveSpeed = MoveSpeed;
            me.position = Spawn;
            me.isOnGround = true;
            me.bossList = BossList();
            Sync();
            me.onEnterWorld();
            app.addSpaceGeometryMapping(player.space, "Stage/Map" + player.space);
            foreach (Rec o in Others(player))
                Show(o);
            Online();
            me.SC_sendVideoLeftTime(player.csjLeft, player.gdtLeft);
        }

        internal void UpdatePlayer(uint space, Vector3 position)
        {
            if (player != null && player.space == space)
                player.position = position;
        }

        internal void Call(int id, string method, object[] args)
        {
            Rec r = avatars.Find(a => a.id == id);
            if (r != null)
                Call(r, method, args);
        }

        void Call(Rec r, string method, object[] args)
        {
            switch (method)
            {
                case "jumpUp": ToOthers(r, a => a.onJump()); break;
                case "fallDown": ToOthers(r, a => a.onFall()); break;
                case "die": r.deaths++; ToOthers(r, a => a.onDie()); break;
                case "restart":
                    r.lives = Math.Max(0, r.lives - 1);
                    ToOthers(r, a => a.onRestart());
                    ToCaller(r, a => a.SC_sendHp());
                    break;
                case "talk": ToOthers(r, a => a.onTalk((string)args[0])); break;
                case "CS_DamageBoss": DamageBoss(r, Convert.ToUInt32(args[0])); break;
                case "CS_reqRank": ReqRank(r, Convert.ToUInt16(args[0]), Convert.ToUInt16(args[1]), Convert.ToByte(args[2])); break;
                case "CS_WatchCSJRewardVideoComplete": Reward(r, ref r.csjLeft); break;
                case "CS_WatchGDTRewardVideoComplete": Reward(r, ref r.gdtLeft); break;
                case "EnterSpace": EnterSpace(r, Convert.ToUInt32(args[0])); break;
                default: Debug.LogError("GameServer: no method " + method); break;
            }
            Sync();
        }

        void DamageBoss(Rec r, uint damage)
        {
            uint s = r.space;
            bossHp[s] -= Math.Min(bossHp[s], damage);
            r.damage += damage;
            ulong total = 0;
            foreach (Rec a in avatars)
                total += a.damage;
            foreach (Rec a in avatars)
                a.damagerate = (byte)(total == 0 ? 0 : a.damage * 100 / total);
            if (player != null && player.space == s)
            {
                Avatar me = (Avatar)app.player();
                me.bossList = BossList();
                me.SC_BossHpUpdate(bossHp[s], (ushort)s);
            }
        }

        void ReqRank(Rec r, ushort page, ushort size, byte type)
        {
            List<Rec>[] boards = Rank(r);
            if (type < 1 || type > 3)
                return;
            List<Rec> board = boards[type - 1];
            RANKDATA_LIST list = new RANKDATA_LIST();
            foreach (Rec a in board.Skip((page - 1) * size).Take(size))
                list.values.Add(new RANKDATA { idx = (ushort)(list.values.Count + 1), name = a.name, damagerate = a.damagerate, damage = a.damage, die = a.deaths });
            ushort pages = (ushort)Math.Max(1, (board.Count + size - 1) / Math.Max(1, (int)size));
            ToCaller(r, a => a.SC_sendRankList(list, pages, page, type));
        }

        // Sorts the three boards, highest first, and sets r's place on each.
        List<Rec>[] Rank(Rec r)
        {
            List<Rec>[] boards = { Board(a => a.damagerate), Board(a => a.damage), Board(a => a.deaths) };
            for (int i = 0; i < 3; i++)
                r.ranks[i] = (uint)boards[i].IndexOf(r) + 1;
            return boards;
        }

        List<Rec> Board(Func<Rec, ulong> key)
        {
            return avatars.OrderByDescending(key).ToList();
        }

        void Reward(Rec r, ref int left)
        {
            r.lives++;
            left = Math.Max(0, left - 1);
            ToCaller(r, a => a.SC_sendHp());
            ToCaller(r, a => a.SC_sendVideoLeftTime(r.csjLeft, r.gdtLeft));
        }

        void EnterSpace(Rec r, uint space)
        {
            if (space < 1 || space > 10)
                return;
            if (r != player)
            {
                Hide(r);
                r.space = space;
                r.position = Spawn;
                if (Sees(r))
                    Show(r);
                return;
            }
            foreach (Rec o in Others(r))
                Hide(o);
            r.space = space;
            r.position = Spawn;
            Avatar me = (Avatar)app.player();
            me.bossList = BossList();
            me.isOnGround = true;
            app.addSpaceGeometryMapping(space, "Stage/Map" + space);
            foreach (Rec o in Others(r))
                Show(o);
            me.setPosition(Spawn);
        }

        Rec Add(string name, uint space)
        {
            Rec r = new Rec { id = ++lastId, name = name, space = space };
            avatars.Add(r);
            return r;
        }

        Rec Peer(int id)
        {
            return avatars.Find(a => a.id == id && a != player);
        }

        List<Rec> Others(Rec r)
        {
            return avatars.Where(a => a != r && a.space == r.space).ToList();
        }

        bool Sees(Rec r)
        {
            return player != null && r != player && r.space == player.space;
        }

        // r comes into the view of the player's game.
        void Show(Rec r)
        {
            Avatar a = (Avatar)app.createEntity(r.id, "Avatar");
            a.position = r.position;
            a.isOnGround = true;
            a.onEnterWorld();
            a.set_name(r.name);
            a.set_moveSpeed(MoveSpeed);
            a.setPosition(r.position);
        }

        void Hide(Rec r)
        {
            Entity e;
            if (r == player || !app.entities.TryGetValue(r.id, out e))
                return;
            app.entities.Remove(r.id);
            e.onLeaveWorld();
        }

        // The peer r did something: the player's game hears it when r is in its view.
        void ToOthers(Rec r, Action<Avatar> send)
        {
            Entity e;
            if (r != player && app.entities.TryGetValue(r.id, out e))
                send((Avatar)e);
        }

        void ToCaller(Rec r, Action<Avatar> send)
        {
            if (r == player)
                send((Avatar)app.player());
        }

        void Online()
        {
            if (player != null)
                ((Avatar)app.player()).SC_CurOnlineNum((uint)avatars.Count);
        }

        // The player's own properties reach its Avatar when they change.
        void Sync()
        {
            if (player == null)
                return;
            Avatar me = (Avatar)app.player();
            Rank(player);
            if (me.lifeTime.Num != player.lives) me.lifeTime.Num = player.lives;
            if (me.damage.Num != player.damage) me.damage.Num = player.damage;
            if (me.damagerate.Num != player.damagerate) me.damagerate.Num = player.damagerate;
            if (me.dietime.Num != player.deaths) me.dietime.Num = player.deaths;
            if (me.damagerateRank.Num != player.ranks[0]) me.damagerateRank.Num = player.ranks[0];
            if (me.damageRank.Num != player.ranks[1]) me.damageRank.Num = player.ranks[1];
            if (me.dietimeRank.Num != player.ranks[2]) me.dietimeRank.Num = player.ranks[2];
        }

        BOSSDATA_LIST BossList()
        {
            BOSSDATA_LIST list = new BOSSDATA_LIST();
            for (int s = 1; s <= 10; s++)
                list.values.Add(new BOSSDATA { hp = bossHp[s], fullhp = bossFullHp[s] });
            return list;
        }
    }
}
