// Stand-in for the DOTween plug-in (DG.Tweening): float tweens driven by a hidden object's Update,
// moving linearly with Time.deltaTime and calling OnComplete at the end.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public static class DOTween
    {
        private static DOTweenDriver driver;

        // Makes the driver object once per engine: a destroyed driver (e.g. a fresh engine) is
        // replaced, and the tweens it held are gone with it.
        public static void Init()
        {
            if (driver == null) driver = new GameObject("[DOTween]").AddComponent<DOTweenDriver>();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            Init();
            var tween = new Tweener(getter, setter, endValue, duration);
            driver.tweens.Add(tween);
            return tween;
        }
    }

    public class Tweener
    {
        private readonly DOGetter<float> getter;
        private readonly DOSetter<float> setter;
        private readonly float endValue, duration;
        private float startValue, elapsed;
        private bool started;
        private TweenCallback onComplete;

        internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        // Advances by dt; true once the tween has reached its end (and called its callback).
        internal bool Step(float dt)
        {
            if (!started)
            {
                startValue = getter();
                started = true;
            }
            elapsed += dt;
            if (elapsed < duration)
            {
                setter(startValue + (endValue - startValue) * (elapsed / duration));
                return false;
            }
            setter(endValue);
            if (onComplete != null) onComplete();
            return true;
        }
    }

    internal class DOTweenDriver : MonoBehaviour
    {
        internal readonly List<Tweener> tweens = new List<Tweener>();

        private void Update()
        {
            // A snapshot: tweens made by a callback start on the next frame.
            foreach (var tween in tweens.ToArray())
            {
                bool done;
                try { done = tween.Step(Time.deltaTime); }
                catch (Exception e) { Debug.LogError("DOTween: tween failed and was killed: " + e); done = true; }
                if (done) tweens.Remove(tween);
            }
        }
    }
}
