// Stand-in for the KBEngine client plugin: the client connected to the game server stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KBEngine
{
    public class KBEngineApp
    {
        public static KBEngineApp app;
        public GameServer server;
        public uint spaceID;
        public string entity_type = "";
        public int entity_id;
        public UInt64 entity_uuid;
        public Dictionary<int, Entity> entities = new Dictionary<int, Entity>();

        // A new app starts a new run: every event registration and queued event is dropped.
        public KBEngineApp(GameServer server)
        {
            Event.clear();
            app = this;
            this.server = server;
            server.app = this;
            Event.registerIn("login", this, "login");
            Event.registerIn("updatePlayer", this, "updatePlayer");
        }

        public Entity player()
        {
            Entity e;
            entities.TryGetValue(entity_id, out e);
            return e;
        }

        /// <summary>
        /// The password and extra data are ignored. The player logs in under the username at once,
        /// without contacting a login server.
        /// </summary>
        public void login(string username, string password, byte[] datas)
        {
            server.Login(username);
        }

        public void updatePlayer(uint space, float x, float y, float z, float yaw)
        {
            server.UpdatePlayer(space, new Vector3(x, y, z));
        }

        public Entity createEntity(int id, string className)
        {
            Entity e = (Entity)Activator.CreateInstance(Type.GetType("KBEngine." + className));
            e.id = id;
            e.className = className;
            entities[id] = e;
            return e;
        }

        public void addSpaceGeometryMapping(uint space, string respath)
        {
            spaceID = space;
            Event.fireOut("addSpaceGeometryMapping", respath);
        }
    }
}
