// Stand-in for the Unity engine: the Scene handed to scene-loaded callbacks, and LoadSceneMode.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public enum LoadSceneMode
    {
        Single
    }
}
