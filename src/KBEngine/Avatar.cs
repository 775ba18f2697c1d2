/*
 * Holds the client side of the avatar entity: its synced properties, the server's calls on it, and
 * the calls it can make. Property setters and SC_ methods pass what arrives on as out-events
 * through Event.fireOut, and the on-methods do so only for other players' avatars. The two
 * entity-call classes send named calls with their arguments to the base and cell parts, and the
 * Avatar constructor makes one of each for itself.
 */
using System;

namespace KBEngine
{
    public class Avatar : Entity
    {
        public AvatarBaseEntityCall baseEntityCall;
        public AvatarCellEntityCall cellEntityCall;

        public string name = "";
        public Byte moveSpeed;
        public SafeInt lifeTime = new SafeInt(0);
        public SafeULong damage = new SafeULong(0);
        public SafeByte damagerate = new SafeByte(0);
        public SafeUInt dietime = new SafeUInt(0);
        public SafeUInt damageRank = new SafeUInt(0);
        public SafeUInt damagerateRank = new SafeUInt(0);
        public SafeUInt dietimeRank = new SafeUInt(0);
        public BOSSDATA_LIST bossList = new BOSSDATA_LIST();

        public Avatar()
        {
            baseEntityCall = new AvatarBaseEntityCall(this);
            cellEntityCall = new AvatarCellEntityCall(this);
        }

        public void EnterSpace(UInt32 spaceID)
        {
            baseEntityCall.EnterSpace(spaceID);
        }

        public override void onEnterWorld()
        {
            // The player's own avatar starts the scene loading; the others are shown by World.
            if (isPlayer())
                Event.fireOut("onAvatarEnterWorld", KBEngineApp.app.entity_uuid, id, this);
            else
                base.onEnterWorld();
        }

        public void set_name(string v)
        {
            // The field is set before the event fires, so handlers reading the avatar see the new
            // value.
            name = v;
            Event.fireOut("set_name", this, v);
        }

        public void set_moveSpeed(Byte v)
        {
            moveSpeed = v;
            Event.fireOut("set_moveSpeed", this, v);
        }

        public void SC_sendHp()
        {
            Event.fireOut("SC_sendHp");
        }

        public void SC_CurOnlineNum(UInt32 num)
        {
            Event.fireOut("SC_CurOnlineNum", num);
        }

        public void SC_sendRankList(RANKDATA_LIST list, UInt16 totalPage, UInt16 page, Byte type)
        {
            Event.fireOut("SC_sendRankList", list, totalPage, page, type);
        }

        public void SC_BossHpUpdate(UInt64 hp, UInt16 spaceID)
        {
            Event.fireOut("SC_BossHpUpdate", hp, spaceID);
        }

        // 今日剩余可看的激励视频次数
        public void SC_sendVideoLeftTime(Int32 csjLeft, Int32 gdtLeft)
        {
            // Both counts go to the ad SDK singleton, one for each video source.
            Utils.Singleton<ADSDK>.Instance().InitCSJVideoLeftTime(csjLeft);
            Utils.Singleton<ADSDK>.Instance().InitGDTVideoLeftTime(gdtLeft);
        }

        public void onJump()
        {
            // Fires only for other players' avatars; for the player's own one, jump, fall, die,
            // restart and talk raise no event here.
            if (!isPlayer())
                Event.fireOut("otherAvatarOnJump", this);
        }

        public void onFall()
        {
            if (!isPlayer())
                Event.fireOut("otherAvatarOnFall", this);
        }

        public void onDie()
        {
            if (!isPlayer())
                Event.fireOut("otherAvatarOnDie", this);
        }

        public void onRestart()
        {
            if (!isPlayer())
                Event.fireOut("otherAvatarOnRestart", this);
        }

        public void onTalk(string content)
        {
            if (!isPlayer())
                Event.fireOut("otherAvatarOnTalk", this, content);
        }
    }

    public class AvatarBaseEntityCall : EntityCall
    {
        public AvatarBaseEntityCall(Entity entity) : base(entity)
        {
        }

        public void CS_reqRank(UInt16 page, UInt16 size, Byte type)
        {
            // sendCall takes the remote method's name and then its arguments in order.
            sendCall("CS_reqRank", page, size, type);
        }

        public void CS_DamageBoss(UInt32 damage, Byte type)
        {
            sendCall("CS_DamageBoss", damage, type);
        }

        public void CS_WatchCSJRewardVideoComplete()
        {
            sendCall("CS_WatchCSJRewardVideoComplete");
        }

        public void CS_WatchGDTRewardVideoComplete()
        {
            sendCall("CS_WatchGDTRewardVideoComplete");
        }

        public void EnterSpace(UInt32 spaceID)
        {
            sendCall("EnterSpace", spaceID);
        }
    }

    public class AvatarCellEntityCall : EntityCall
    {
        public AvatarCellEntityCall(Entity entity) : base(entity)
        {
        }

        public void restart()
        {
            // Host.Peer sends these same names, restart, talk, jumpUp, fallDown and die, for other
            // players.
            sendCall("restart");
        }

        public void talk(string content)
        {
            sendCall("talk", content);
        }

        public void jumpUp()
        {
            sendCall("jumpUp");
        }

        public void fallDown()
        {
            sendCall("fallDown");
        }

        public void die()
        {
            sendCall("die");
        }
    }
}
