// A small working replacement for the HOTween tween engine: tweens really move a property over
// time with the given ease, and sequences run their callbacks and intervals in order. It runs on a
// hidden object that lives across scenes, as HOTween's own does. Only what the game calls is here.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    public enum EaseType { Linear, EaseInBack, EaseOutBack }

    public enum UpdateType { Update, TimeScaleIndependentUpdate }

    public class TweenParms
    {
        internal readonly List<(string name, object to)> props = new List<(string, object)>();
        internal EaseType ease = EaseType.Linear;

        public TweenParms Prop(string propertyName, object endValue)
        {
            props.Add((propertyName, endValue));
            return this;
        }

        public TweenParms Ease(EaseType easeType)
        {
            ease = easeType;
            return this;
        }

        // The stand-in has no time scale, so every tween already runs independent of it.
        public TweenParms TimeScale(float timeScale) => this;
        public TweenParms UpdateType(UpdateType updateType) => this;
    }

    public static class HOTween
    {
        static List<Func<float, bool>> running;

        /// <summary>Adds a step run each frame with the frame's time until it answers true.</summary>
        internal static void Run(Func<float, bool> step)
        {
            if (running == null || driver == null)
            {
                running = new List<Func<float, bool>>();
                var go = new GameObject("HOTween");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<HOTweenDriver>();
            }
            running.Add(step);
        }

        static HOTweenDriver driver;

        internal static void Update(float deltaTime)
        {
            foreach (var step in running.ToArray())
            {
                if (step(deltaTime))
                {
                    running.Remove(step);
                }
            }
        }

        /// <summary>
        /// Here every named property must be a public Vector3 property, and nothing is returned.
        /// HOTween also tweens fields and other types such as floats and colours, and returns the
        /// Tweener it made.
        /// </summary>
        public static void To(object target, float duration, TweenParms parms)
        {
            var tweens = new List<Action<float>>();
            foreach (var (name, to) in parms.props)
            {
                var property = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                var from = (Vector3)property.GetValue(target);
                var end = (Vector3)to;
                tweens.Add(t => property.SetValue(target, new Vector3(
                    from.x + (end.x - from.x) * t, from.y + (end.y - from.y) * t, from.z + (end.z - from.z) * t)));
            }
            float elapsed = 0;
            Run(deltaTime =>
            {
                if (target is UnityEngine.Object o && o == null)
                {
                    return true;
                }
                elapsed += deltaTime;
                float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
                tweens.ForEach(tween => tween(Eased(parms.ease, t)));
                return t >= 1;
            });
        }

        const float Overshoot = 1.70158f;

        static float Eased(EaseType ease, float t)
        {
            switch (ease)
            {
                case EaseType.EaseInBack:
                    return t * t * ((Overshoot + 1) * t - Overshoot);
                case EaseType.EaseOutBack:
                    t -= 1;
                    return t * t * ((Overshoot + 1) * t + Overshoot) + 1;
                default:
                    return t;
            }
        }
    }

    public class HOTweenDriver : MonoBehaviour
    {
        void Update() => HOTween.Update(Time.deltaTime);
    }

    /// <summary>
    /// This sequence takes only callbacks and intervals and can only be played. HOTween's Sequence
    /// also appends and inserts tweens and can be paused, rewound or restarted.
    /// </summary>
    public class Sequence
    {
        readonly List<(float interval, Action callback)> items = new List<(float, Action)>();

        public void AppendCallback(Action callback) => items.Add((0, callback));
        public void AppendInterval(float duration) => items.Add((duration, null));

        public void Play()
        {
            int next = 0;
            float waited = 0;
            HOTween.Run(deltaTime =>
            {
                waited += deltaTime;
                for (; next < items.Count; next++)
                {
                    if (items[next].callback != null)
                    {
                        items[next].callback();
                    }
                    else if (waited >= items[next].interval)
                    {
                        waited -= items[next].interval;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            });
        }
    }
}
