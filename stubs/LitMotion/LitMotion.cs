// Stand-in for LitMotion (tween package): float motions with easing and loops, advanced by the engine's frame step.
using System;
using UnityEngine;

namespace LitMotion
{
    public enum Ease
    {
        Linear,
        InOutSine
    }

    public enum LoopType
    {
        /// <summary>Each loop runs from start to end again.</summary>
        Restart,
        /// <summary>Loops alternate forwards and backwards.</summary>
        Yoyo
    }

    public static class LMotion
    {
        public static MotionBuilder Create(float from, float to, float duration)
        {
            return new MotionBuilder { from = from, to = to, duration = duration, loops = 1 };
        }
    }

    public struct MotionBuilder
    {
        internal float from;
        internal float to;
        internal float duration;
        internal Ease ease;
        internal int loops;
        internal LoopType loopType;

        public MotionBuilder WithEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        /// <summary>A negative count loops for ever.</summary>
        public MotionBuilder WithLoops(int loops, LoopType loopType = LoopType.Restart)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        /// <summary>Calls action with the start value now, then with the eased value every frame until done.</summary>
        public MotionHandle Bind(Action<float> action)
        {
            var motion = new Motion { settings = this, action = action };
            motion.Invoke(0);
            if (loops >= 0 && duration * loops <= 0)
            {
                motion.done = true;
            }
            if (!motion.done)
            {
                EngineLoop.Ticked += motion.Tick;
            }
            return default;
        }
    }

    public struct MotionHandle
    {
    }

    internal class Motion
    {
        public MotionBuilder settings;
        public Action<float> action;
        public bool done;
        private float _time;

        public void Tick(float deltaTime)
        {
            _time += deltaTime;
            float total = settings.duration * settings.loops;
            bool finished = settings.loops >= 0 && _time >= total;
            Invoke(finished ? total : _time);
            if (finished)
            {
                Stop();
            }
        }

        public void Stop()
        {
            done = true;
            EngineLoop.Ticked -= Tick;
        }

        /// <summary>Calls the action with the value at time t; an exception is logged and cancels the motion, as LitMotion does.</summary>
        public void Invoke(float t)
        {
            float progress = 1;
            int loop = Math.Max(0, settings.loops - 1);
            if (settings.duration > 0 && (settings.loops < 0 || t < settings.duration * settings.loops))
            {
                loop = (int)(t / settings.duration);
                progress = t / settings.duration - loop;
            }
            if (settings.loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                progress = 1 - progress;
            }
            try
            {
                action(settings.from + (settings.to - settings.from) * Evaluate(settings.ease, progress));
            }
            catch (Exception exception)
            {
                Debug.LogError(exception.ToString());
                Stop();
            }
        }

        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1) / 2;
                default: return t;
            }
        }
    }
}
