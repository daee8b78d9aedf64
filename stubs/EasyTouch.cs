// A plain stand-in for EasyTouch: QuickDrag and QuickTouch as components that can be turned on and
// off. The host hands QuickDrag the pointer's way.
using UnityEngine;

namespace HedgehogTeam.EasyTouch {
    public class QuickDrag : MonoBehaviour {
        /// <summary>
        /// While enabled, moves its object with the pointer from one point to another and lets go:
        /// the object's components are sent OnDragEnd.
        /// </summary>
        public void drag(Vector3 from, Vector3 to) {
            if (enabled) {
                transform.position = transform.position + to - from;
                gameObject.SendMessage("OnDragEnd");
            }
        }
    }

    public class QuickTouch : MonoBehaviour {
    }
}
