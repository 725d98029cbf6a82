// Stand-in for DOTween (DG.Tweening), the motion plug-in, which no registry serves: a tween goes linearly from the
// value at its start (after its delay) to its end value, stepped each frame by a ticker kept across scenes.
// Only the members that the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear
    }

    public class Tween
    {
        internal Component target;
        internal float duration, delay, elapsed;
        internal Func<Action<float>> begin;
        internal bool killed;
        Action<float> apply;
        Action onUpdate, onComplete;

        public Tween OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        public Tween OnUpdate(Action action)
        {
            onUpdate = action;
            return this;
        }

        public Tween SetDelay(float seconds)
        {
            delay = seconds;
            return this;
        }

        /// <summary>
        /// This stub ignores the ease, so every tween runs linearly. Real DOTween applies the given
        /// ease, with OutQuad as its default.
        /// </summary>
        public Tween SetEase(Ease ease)
        {
            return this;
        }

        public void Kill()
        {
            killed = true;
        }

        internal bool Dead => killed || target != null && target.destroyed;

        // Steps the tween; true once it is over.
        internal virtual bool Step(float dt)
        {
            if (Dead)
            {
                return true;
            }
            if ((delay -= dt) > 0)
            {
                return false;
            }
            apply ??= begin();
            elapsed += dt;
            apply(elapsed < duration ? elapsed / duration : 1);
            onUpdate?.Invoke();
            if (elapsed < duration)
            {
                return false;
            }
            onComplete?.Invoke();
            return true;
        }

        internal void Restart()
        {
            apply = null;
            elapsed = 0;
        }
    }

    public class Sequence : Tween
    {
        List<Tween> tweens = new List<Tween>();
        int current, loops = 1;

        public Sequence Append(Tween tween)
        {
            DOTween.tweens.Remove(tween);
            tweens.Add(tween);
            target ??= tween.target;
            return this;
        }

        public Sequence SetLoops(int loops)
        {
            this.loops = loops;
            return this;
        }

        internal override bool Step(float dt)
        {
            if (Dead)
            {
                return true;
            }
            if (!tweens[current].Step(dt) || ++current < tweens.Count)
            {
                return false;
            }
            current = 0;
            tweens.ForEach(t => t.Restart());
            return --loops == 0;
        }
    }

    public static class DOTween
    {
        internal static List<Tween> tweens = new List<Tween>();
        static GameObject ticker;

        /// <summary>
        /// This stub's Init does nothing, and it makes its ticker on the first tween. Real
        /// DOTween.Init sets up its engine and settings.
        /// </summary>
        public static void Init()
        {
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static Tween To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration)
        {
            return Add(null, duration, () =>
            {
                Vector2 a = getter();
                return p => setter(new Vector2(a.x + (endValue.x - a.x) * p, a.y + (endValue.y - a.y) * p));
            });
        }

        public static Tween To(Func<int> getter, Action<int> setter, int endValue, float duration)
        {
            return Add(null, duration, () =>
            {
                int a = getter();
                return p => setter((int)Math.Round(a + (endValue - a) * p));
            });
        }

        internal static Tween Add(Component target, float duration, Func<Action<float>> begin)
        {
            return Add(new Tween { target = target, duration = duration, begin = begin });
        }

        static T Add<T>(T tween) where T : Tween
        {
            if (ticker == null)
            {
                ticker = new GameObject("[DOTween]");
                ticker.AddComponent<Ticker>();
                UnityEngine.Object.DontDestroyOnLoad(ticker);
            }
            tweens.Add(tween);
            return tween;
        }

        class Ticker : MonoBehaviour
        {
            void Update()
            {
                foreach (Tween tween in tweens.ToArray())
                {
                    if (tween.Step(Time.deltaTime))
                    {
                        tweens.Remove(tween);
                    }
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        // An axis given as NaN is left as it is, so that tweens on other axes of the same transform go on.
        static Vector3 Mix(Vector3 from, Vector3 to, float p, Vector3 now)
        {
            return new Vector3(Mix(from.x, to.x, p, now.x), Mix(from.y, to.y, p, now.y), Mix(from.z, to.z, p, now.z));
        }

        static float Mix(float from, float to, float p, float now)
        {
            return float.IsNaN(to) ? now : from + (to - from) * p;
        }

        public static Tween DOMove(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.Add(t, duration, () =>
            {
                Vector3 a = t.position;
                return p => t.position = Mix(a, endValue, p, t.position);
            });
        }

        public static Tween DOMoveX(this Transform t, float endValue, float duration)
        {
            return t.DOMove(new Vector3(endValue, float.NaN, float.NaN), duration);
        }

        public static Tween DOMoveY(this Transform t, float endValue, float duration)
        {
            return t.DOMove(new Vector3(float.NaN, endValue, float.NaN), duration);
        }

        public static Tween DOMoveZ(this Transform t, float endValue, float duration)
        {
            return t.DOMove(new Vector3(float.NaN, float.NaN, endValue), duration);
        }

        /// <summary>
        /// This stub moves each Euler angle straight to its end value, so going from 350 to 10
        /// turns 340 degrees back. Real DORotate's default mode takes the shortest way.
        /// </summary>
        public static Tween DORotate(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.Add(t, duration, () =>
            {
                Vector3 a = t.eulerAngles;
                return p => t.eulerAngles = Mix(a, endValue, p, a);
            });
        }

        /// <summary>
        /// This stub turns only about the vertical axis. Real DOLookAt, with no axis constraint,
        /// also tilts to face the target.
        /// </summary>
        public static Tween DOLookAt(this Transform t, Vector3 towards, float duration)
        {
            Vector3 d = towards - t.position;
            return t.DORotate(new Vector3(0, (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI), 0), duration);
        }

        public static Tween DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.Add(t, duration, () =>
            {
                Vector3 a = t.localScale;
                return p => t.localScale = Mix(a, endValue, p, a);
            });
        }

        public static void DOKill(this Transform t)
        {
            DOTween.tweens.FindAll(tween => tween.target == t).ForEach(tween => tween.Kill());
        }

        public static Tween DOColor(this Text text, Color endValue, float duration)
        {
            return DOTween.Add(text, duration, () =>
            {
                Color c = text.color;
                return p => text.color = new Color { r = c.r + (endValue.r - c.r) * p, g = c.g + (endValue.g - c.g) * p, b = c.b + (endValue.b - c.b) * p, a = c.a + (endValue.a - c.a) * p };
            });
        }

        public static Tween DOFade(this CanvasGroup group, float endValue, float duration)
        {
            return DOTween.Add(group, duration, () =>
            {
                float a = group.alpha;
                return p => group.alpha = a + (endValue - a) * p;
            });
        }
    }
}
