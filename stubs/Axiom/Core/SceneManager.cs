// Stand-in for the Axiom 3-D engine: the scene manager, which makes and finds the scene's
// cameras, lights, entities and nodes.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Axiom.Graphics;
using Axiom.Math;

namespace Axiom.Core
{
    public enum SceneType
    {
        Generic,
        ExteriorClose,
        ExteriorFar,
        Interior,
    }

    /// <summary>
    /// Holds a scene: a root node, and cameras, lights and entities by unique name (making one
    /// of a name taken throws; finding an unknown one throws).
    /// </summary>
    public class SceneManager
    {
        private readonly SceneNode rootNode;
        private readonly Dictionary<string, Camera> cameras = new Dictionary<string, Camera>();
        private readonly Dictionary<string, Light> lights = new Dictionary<string, Light>();
        private readonly Dictionary<string, Entity> entities = new Dictionary<string, Entity>();

        public SceneManager()
        {
            rootNode = new SceneNode(this, "SceneRoot");
        }

        public SceneNode RootSceneNode { get { return rootNode; } }
        public ColorEx AmbientLight { get; set; }
        public ShadowTechnique ShadowTechnique { get; set; }

        public void SetSkyBox(bool enable, string materialName, float distance)
        {
        }

        public Camera CreateCamera(string name)
        {
            Camera camera = new Camera(name);
            cameras.Add(name, camera);
            return camera;
        }

        public Camera GetCamera(string name)
        {
            return cameras[name];
        }

        public Light CreateLight(string name)
        {
            Light light = new Light(name);
            lights.Add(name, light);
            return light;
        }

        public Light GetLight(string name)
        {
            return lights[name];
        }

        public Entity CreateEntity(string name, string meshName)
        {
            Entity entity = new Entity(name, MeshManager.Instance.Load(meshName));
            entities.Add(name, entity);
            return entity;
        }

        /// <summary>Forgets the entity and detaches it from its node.</summary>
        public void RemoveEntity(string name)
        {
            Entity entity;
            if (entities.TryGetValue(name, out entity))
            {
                if (entity.ParentNode != null)
                {
                    entity.ParentNode.DetachObject(entity);
                }
                entities.Remove(name);
            }
        }

        public SceneNode CreateSceneNode(string name)
        {
            return new SceneNode(this, name);
        }

        /// <summary>
        /// Each visible scene node that holds an entity: entity name, mesh name, world position.
        /// </summary>
        internal void Describe(StringBuilder text)
        {
            Describe(rootNode, text);
        }

        private void Describe(Node node, StringBuilder text)
        {
            SceneNode sceneNode = node as SceneNode;
            if (sceneNode != null && !sceneNode.Visible)
            {
                return;
            }
            if (sceneNode != null)
            {
                foreach (MovableObject obj in sceneNode.Objects)
                {
                    Entity entity = obj as Entity;
                    if (entity != null)
                    {
                        Vector3 p = sceneNode.DerivedPosition;
                        text.AppendLine(string.Format(CultureInfo.InvariantCulture,
                            "  Entity {0} mesh={1} pos=({2:0.#},{3:0.#},{4:0.#})",
                            entity.Name, entity.Mesh.Name, p.x, p.y, p.z));
                    }
                }
            }
            foreach (Node child in node.Children)
            {
                Describe(child, text);
            }
        }
    }

    /// <summary>The scene managers of the root, one for each scene type.</summary>
    public class SceneManagerEnumerator
    {
        private readonly SceneManager generic = new SceneManager();

        /// <summary>Every scene type shares the one generic scene.</summary>
        public SceneManager GetSceneManager(SceneType type)
        {
            return generic;
        }
    }
}
