// A plain stand-in for DOTween: DOMove and DOScale reach their target over the given seconds on
// the clock of the engine stand-in's frames.
using System;
using System.Collections;
using UnityEngine;

namespace DG.Tweening {
    public static class ShortcutExtensions {
        public static void DOMove(this Transform t, Vector3 to, float seconds) => Engine.run(t, tween(t.position, to, seconds, v => t.position = v));
        public static void DOScale(this Transform t, Vector3 to, float seconds) => Engine.run(t, tween(t.localScale, to, seconds, v => t.localScale = v));

        static IEnumerator tween(Vector3 from, Vector3 to, float seconds, Action<Vector3> set) {
            float start = Engine.time, k = 0;
            while (k < 1) {
                k = Math.Min(1, (Engine.time - start) / seconds);
                set(k < 1 ? from + (to - from) * k : to);
                yield return null;
            }
        }
    }
}
