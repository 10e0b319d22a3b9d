/*
 * Moves a 2D point linearly from Start to End over Duration, driven by the frame time given to
 * Update. Update adds frame time to elapsed and turns it into a progress fraction capped at 1.
 * Current uses that fraction to blend start toward end. Setting Duration zeroes both counters, so
 * it restarts the motion from Start.
 */
using Axiom.Math;

namespace GameFramework.Effects
{
    class LerpEffect : Effect
    {
        Vector2 start;
        Vector2 end;
        float progress;
        float elapsed;
        float duration;

        public LerpEffect() : base()
        {
            start = new Vector2();
            end = new Vector2();
            progress = 0.0f;
            elapsed = 0.0f;
            duration = 0.0f;
        }

        public override void Update(float timesincelast)
        {
            base.Update(timesincelast);
            elapsed += timesincelast;
            // Progress is elapsed over duration, so elapsed 0.5 with duration 2 gives 0.25; only
            // the upper end is clamped.
            progress = elapsed / duration;
            if (progress > 1.0f)
            {
                progress = 1.0f;
            }
        }

        public Vector2 Start
        {
            get
            {
                return start;
            }

            set
            {
                this.start = value;
            }
        }

        public Vector2 End
        {
            get
            {
                return end;
            }

            set
            {
                end = value;
            }
        }

        public Vector2 Current
        {
            get
            {
                // Per-axis lerp: start (0,0), end (10,4) and progress 0.25 give (2.5,1).
                return new Vector2()
                {
                    x = start.x + (end.x - start.x) * progress,
                    y = start.y + (end.y - start.y) * progress
                };
            }
        }

        public float Duration
        {
            get
            {
                return duration;
            }

            set
            {
                // A new duration restarts the interpolation from the beginning.
                duration = value;
                progress = 0.0f;
                elapsed = 0.0f;
            }
        }

        public float Progress
        {
            get
            {
                return progress;
            }
        }

        public bool IsFinished
        {
            get
            {
                // Becomes true once Update has clamped progress to 1.
                return (progress >= 1.0f);
            }
        }
    }
}
