// Stand-in for the KBEngine client plugin: the client side of a server entity.
using UnityEngine;

namespace KBEngine
{
    public class Entity
    {
        public int id;
        public string className;
        public Vector3 position = Vector3.zero;
        public Vector3 direction = Vector3.zero;
        public bool isOnGround;
        public object renderObj;

        public bool isPlayer()
        {
            return id == KBEngineApp.app.entity_id;
        }

        public virtual void onEnterWorld()
        {
            Event.fireOut("onEnterWorld", this);
        }

        public virtual void onLeaveWorld()
        {
            Event.fireOut("onLeaveWorld", this);
        }

        // The server placed the entity there.
        public void setPosition(Vector3 pos)
        {
            position = pos;
            Event.fireOut("set_position", this);
        }

        // The entity moved there.
        public void updatePosition(Vector3 pos)
        {
            position = pos;
            Event.fireOut("updatePosition", this);
        }
    }
}
