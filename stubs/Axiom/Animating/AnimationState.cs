// Stand-in for the Axiom 3-D engine: the state of one of an entity's animations. Animation
// clips are art, which is missing, so every clip is one second long.
namespace Axiom.Animating
{
    /// <summary>
    /// Time, weight and enabled flag of one animation; the time loops or clamps at the ends.
    /// </summary>
    public class AnimationState
    {
        private readonly string name;
        private readonly float length;
        private float time;

        public AnimationState(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public string Name { get { return name; } }
        public float Length { get { return length; } }
        public bool Loop { get; set; }
        public bool IsEnabled { get; set; }
        public float Weight { get; set; }

        public float Time
        {
            get { return time; }
            set
            {
                time = value;
                if (Loop)
                {
                    time %= length;
                    if (time < 0)
                    {
                        time += length;
                    }
                }
                else
                {
                    time = time < 0 ? 0 : time > length ? length : time;
                }
            }
        }

        public void AddTime(float offset)
        {
            Time = time + offset;
        }
    }
}
