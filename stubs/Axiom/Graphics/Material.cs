// Stand-in for the Axiom 3-D engine: materials. Material scripts are art, which is missing, so
// every material is a blank one with one technique, one pass and one texture unit.
using System.Collections.Generic;

namespace Axiom.Graphics
{
    public enum LayerBlendOperationEx
    {
        Source1,
        Source2,
        Modulate,
    }

    public enum LayerBlendSource
    {
        Current,
        Texture,
        Diffuse,
        Specular,
        Manual,
    }

    /// <summary>
    /// The named constants set on a program; they keep the last value set.
    /// </summary>
    public class GpuProgramParameters
    {
        private readonly Dictionary<string, object> constants = new Dictionary<string, object>();

        public void SetNamedConstant(string name, Axiom.Math.Vector3 value)
        {
            constants[name] = value;
        }

        public void SetNamedConstant(string name, Axiom.Math.Vector4 value)
        {
            constants[name] = value;
        }
    }

    /// <summary>A texture layer of a pass; blank, as the art is missing.</summary>
    public class TextureUnitState
    {
        public void SetAlphaOperation(LayerBlendOperationEx op, LayerBlendSource source1, LayerBlendSource source2, float arg1, float arg2, float factor)
        {
        }
    }

    /// <summary>A rendering pass.</summary>
    public class Pass
    {
        private readonly List<TextureUnitState> units = new List<TextureUnitState>();
        private readonly GpuProgramParameters fragmentParameters = new GpuProgramParameters();

        public Pass()
        {
            units.Add(new TextureUnitState());
        }

        public GpuProgramParameters FragmentProgramParameters { get { return fragmentParameters; } }

        public TextureUnitState GetTextureUnitState(int index)
        {
            return units[index];
        }

        public TextureUnitState CreateTextureUnitState(string textureName, int texCoordSet)
        {
            TextureUnitState unit = new TextureUnitState();
            units.Add(unit);
            return unit;
        }
    }

    /// <summary>A way of rendering a material.</summary>
    public class Technique
    {
        private readonly List<Pass> passes = new List<Pass>();

        public Technique()
        {
            passes.Add(new Pass());
        }

        public Pass GetPass(int index)
        {
            return passes[index];
        }
    }

    /// <summary>A named material.</summary>
    public class Material
    {
        private readonly string name;
        private readonly List<Technique> techniques = new List<Technique>();

        public Material(string name)
        {
            this.name = name;
            techniques.Add(new Technique());
        }

        public string Name { get { return name; } }
        public bool Lighting { get; set; }

        public Technique GetTechnique(int index)
        {
            return techniques[index];
        }

        public void Load()
        {
        }
    }

    /// <summary>
    /// Finds materials by name: a name never created gives a blank material, kept under that
    /// name.
    /// </summary>
    public class MaterialManager
    {
        private static readonly MaterialManager instance = new MaterialManager();
        private readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();

        public static MaterialManager Instance
        {
            get { return instance; }
        }

        public Material Create(string name)
        {
            Material material = new Material(name);
            materials[name] = material;
            return material;
        }

        public Material GetByName(string name)
        {
            Material material;
            if (name == null)
            {
                return null;
            }
            if (!materials.TryGetValue(name, out material))
            {
                material = Create(name);
            }
            return material;
        }
    }
}
