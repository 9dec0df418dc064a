// Stand-in for DOTween (DG.Tweening): tweens that run on the host's frame step, through a runner object
// that lives in the scene like DOTween's own.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public class Tween
    {
        internal object Target;
        internal float Duration;
        internal float Elapsed;
        internal Action<float> Apply;
        private Action _onComplete;

        public Tween OnComplete(Action action)
        {
            _onComplete = action;
            return this;
        }

        public Tween SetTarget(object target)
        {
            Target = target;
            return this;
        }

        internal bool Step(float delta)
        {
            Elapsed += delta;
            var t = Duration <= 0 ? 1 : Math.Min(1, Elapsed / Duration);
            Apply?.Invoke(t);
            if (t < 1) return false;
            _onComplete?.Invoke();
            return true;
        }
    }

    public class TweenRunner : MonoBehaviour
    {
        internal readonly List<Tween> Tweens = new List<Tween>();

        internal static TweenRunner Get()
        {
            return FindObjectOfType<TweenRunner>() ?? new GameObject("[DOTween]").AddComponent<TweenRunner>();
        }

        internal static Tween Play(Tween tween)
        {
            Get().Tweens.Add(tween);
            return tween;
        }

        private void Update()
        {
            foreach (var tween in Tweens.ToArray())
            {
                if (Tweens.Contains(tween) && tween.Step(Time.deltaTime)) Tweens.Remove(tween);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = target.localScale;
            // Scale moves linearly from its start value here, unlike DOTween, whose default ease
            // is OutQuad.
            return TweenRunner.Play(new Tween
            {
                Target = target,
                Duration = duration,
                Apply = t => target.localScale = t < 1 ? start + (endValue - start) * t : endValue
            });
        }

        /// <summary>
        /// This returns nothing and takes no complete flag here, unlike DOTween's DOKill, which
        /// returns how many tweens it killed.
        /// </summary>
        public static void DOKill(this Component target)
        {
            TweenRunner.Get().Tweens.RemoveAll(t => t.Target == target);
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, Action callback)
        {
            return TweenRunner.Play(new Tween { Duration = delay }.OnComplete(callback));
        }
    }
}
