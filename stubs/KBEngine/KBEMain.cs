// Stand-in for the KBEngine client plugin: the scene object that hands the queued events to the game each frame.
using UnityEngine;

namespace KBEngine
{
    public class KBEMain : MonoBehaviour
    {
        void Update()
        {
            Event.processOutEvents();
        }
    }
}
