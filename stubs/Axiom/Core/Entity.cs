// Stand-in for the Axiom 3-D engine: an instance of a mesh in the scene.
using System.Collections.Generic;
using Axiom.Animating;
using Axiom.Graphics;
using Axiom.Math;

namespace Axiom.Core
{
    /// <summary>The part of an entity drawn from one sub-mesh.</summary>
    public class SubEntity
    {
        public Material Material { get; set; }
    }

    /// <summary>
    /// A mesh placed in the scene, with its animation states: any name asked for has one.
    /// </summary>
    public class Entity : MovableObject
    {
        private readonly Mesh mesh;
        private readonly List<SubEntity> subEntities = new List<SubEntity>();
        private readonly Dictionary<string, AnimationState> animations = new Dictionary<string, AnimationState>();

        public Entity(string name, Mesh mesh)
            : base(name)
        {
            this.mesh = mesh;
            for (int i = 0; i < mesh.SubMeshCount; i++)
            {
                subEntities.Add(new SubEntity());
            }
            CastShadows = true;
        }

        public Mesh Mesh { get { return mesh; } }
        public List<SubEntity> SubEntities { get { return subEntities; } }

        public string MaterialName { get; set; }

        public float BoundingRadius
        {
            get { return mesh.BoundingSphereRadius; }
        }

        public override AxisAlignedBox BoundingBox
        {
            get { return mesh.BoundingBox; }
        }

        public AnimationState GetAnimationState(string name)
        {
            AnimationState state;
            if (!animations.TryGetValue(name, out state))
            {
                state = new AnimationState(name, 1);
                animations[name] = state;
            }
            return state;
        }
    }
}
