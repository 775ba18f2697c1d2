// Stand-in for DOTween's DOTweenAnimation component: a plain MonoBehaviour (DOKill comes from the Component extension).
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
    }
}
