// Stand-in for the Axiom 3-D engine: particle systems. Particle templates are art, which is
// missing, so every system has one emitter whose settings are kept; nothing is emitted.
using System.Collections.Generic;
using Axiom.Core;
using Axiom.Math;

namespace Axiom.ParticleSystems
{
    /// <summary>An emitter's settings.</summary>
    public class ParticleEmitter
    {
        public bool IsEnabled { get; set; } = true;
        public Vector3 Direction { get; set; }
        public float Angle { get; set; }
        public float Duration { get; set; }
        public float TimeToLive { get; set; }
    }

    /// <summary>A particle system made from a template, with its emitters.</summary>
    public class ParticleSystem : MovableObject
    {
        private readonly List<ParticleEmitter> emitters = new List<ParticleEmitter>();

        public ParticleSystem(string name)
            : base(name)
        {
            emitters.Add(new ParticleEmitter());
        }

        public List<ParticleEmitter> Emitters { get { return emitters; } }
    }

    /// <summary>Creates particle systems from templates and keeps them by name until removed.</summary>
    public class ParticleSystemManager
    {
        private static readonly ParticleSystemManager instance = new ParticleSystemManager();
        private readonly Dictionary<string, ParticleSystem> systems = new Dictionary<string, ParticleSystem>();

        public static ParticleSystemManager Instance
        {
            get { return instance; }
        }

        /// <summary>Throws when a system of that name exists.</summary>
        public ParticleSystem CreateSystem(string name, string templateName)
        {
            ParticleSystem system = new ParticleSystem(name);
            lock (systems) systems.Add(name, system);
            return system;
        }

        public void RemoveSystem(string name)
        {
            lock (systems) systems.Remove(name);
        }
    }
}
