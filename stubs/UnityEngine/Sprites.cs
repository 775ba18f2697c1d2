// Stand-in for the Unity engine: the UnityEngine.Sprites namespace, which EmptyImage imports and does not use.
namespace UnityEngine.Sprites
{
}
