// Stand-in for the KBEngine client plugin: the proxy through which an entity calls its side on the server.
namespace KBEngine
{
    public class EntityCall
    {
        public Entity entity;

        public EntityCall(Entity entity)
        {
            this.entity = entity;
        }

        protected void sendCall(string method, params object[] args)
        {
            UnityEngine.Debug.Log("server: " + method + "(" + string.Join(", ", args) + ")");
            KBEngineApp.app.server.Call(entity.id, method, args);
        }
    }
}
