using System.Linq;

using GameFramework.Objects;

using Axiom.Math;


namespace GameFramework.Movement
{
    /// <summary>
    /// Class responsible computing movement and commands for agents.
    /// Implementation is separated from the GameAgent class to allow
    /// easier switching of movement without destroying and
    /// reconstructing objects.
    /// </summary>
    internal abstract class BaseMovement
    {
        private string _name;
        protected StdObject _outer;

        /// <summary>
        /// The default gravity is 1000 units per second squared, pointing down.
        /// </summary>
        protected Vector3 _gravity = new Vector3(0, -1000, 0);
        protected float _friction;

        public BaseMovement(string name, StdObject outer)
        {
            _name = name;
            _outer = outer;
        }

        public string Name
        {
            get { return _name; }
        }
        
        public virtual Vector3 Gravity
        {
            get { return _gravity; }
            set { _gravity = value; }
        }

        public virtual float Friction
        {
            get { return _friction; }
            set { _friction = value; }
        }

        /// <summary>
        /// Extracts the component of vec along upBasis from the vector
        /// </summary>
        public Vector3 Flatten(Vector3 vec, Vector3 upBasis)
        {
            float dontCare;
            return Flatten(vec, upBasis, out dontCare);
        }
        /// <summary>
        /// upBasis should be unit length, or the result is scaled wrongly; vertical returns the
        /// signed component that was removed.
        /// </summary>
        public Vector3 Flatten(Vector3 vec, Vector3 upBasis, out float vertical)
        {
            vertical =  vec.Dot(upBasis);

            vec -= vertical * upBasis;

            return vec;
        }

        public abstract void Activate();
        public abstract void Deactivate();

        public virtual void Update(float timeSinceLast)
        {

        }

    }
}
