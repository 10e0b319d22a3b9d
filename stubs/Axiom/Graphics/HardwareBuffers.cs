// Stand-in for the Axiom 3-D engine: hardware vertex and index buffers over real memory, and the
// vertex and index data that meshes keep them in.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Axiom.Graphics
{
    public enum BufferUsage
    {
        Static,
        Dynamic,
        WriteOnly,
        StaticWriteOnly,
        DynamicWriteOnly,
    }

    public enum BufferLocking
    {
        Normal,
        Discard,
        ReadOnly,
        NoOverwrite,
    }

    public enum IndexType
    {
        Size16,
        Size32,
    }

    public enum VertexElementType
    {
        Float1,
        Float2,
        Float3,
        Float4,
        Color,
    }

    public enum VertexElementSemantic
    {
        Position,
        Normal,
        Diffuse,
        Specular,
        TexCoords,
    }

    /// <summary>
    /// A block of unmanaged memory: what is written through Lock stays and reads back until
    /// Dispose frees it.
    /// </summary>
    public abstract class HardwareBuffer : IDisposable
    {
        private IntPtr data;

        protected HardwareBuffer(int sizeInBytes)
        {
            data = Marshal.AllocHGlobal(System.Math.Max(sizeInBytes, 1));
        }

        /// <summary>
        /// The locking mode is ignored. Discard keeps the old contents, ReadOnly still allows
        /// writes, and locking twice without Unlock is not refused. Every call returns the same
        /// block until Dispose.
        /// </summary>
        public IntPtr Lock(BufferLocking locking)
        {
            if (data == IntPtr.Zero)
            {
                throw new ObjectDisposedException("HardwareBuffer");
            }
            return data;
        }

        /// <summary>
        /// This is empty because writes already sit in the one block, so nothing is copied to a
        /// device as an Axiom unlock would.
        /// </summary>
        public void Unlock()
        {
        }

        public void Dispose()
        {
            if (data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(data);
                data = IntPtr.Zero;
            }
        }
    }

    public class HardwareVertexBuffer : HardwareBuffer
    {
        private readonly int numVertices;

        /// <summary>
        /// The usage is ignored. Each buffer is plain memory of vertexSize times numVertices bytes,
        /// and at least one byte.
        /// </summary>
        public HardwareVertexBuffer(int vertexSize, int numVertices, BufferUsage usage)
            : base(vertexSize * numVertices)
        {
            this.numVertices = numVertices;
        }

        public int VertexCount { get { return numVertices; } }
    }

    public class HardwareIndexBuffer : HardwareBuffer
    {
        private readonly int numIndices;

        public HardwareIndexBuffer(IndexType type, int numIndices, BufferUsage usage)
            : base((type == IndexType.Size16 ? 2 : 4) * numIndices)
        {
            this.numIndices = numIndices;
        }

        public int IndexCount { get { return numIndices; } }
    }

    /// <summary>Makes hardware buffers.</summary>
    public class HardwareBufferManager
    {
        private static readonly HardwareBufferManager instance = new HardwareBufferManager();

        public static HardwareBufferManager Instance
        {
            get { return instance; }
        }

        public HardwareVertexBuffer CreateVertexBuffer(int vertexSize, int numVertices, BufferUsage usage)
        {
            return new HardwareVertexBuffer(vertexSize, numVertices, usage);
        }

        public HardwareIndexBuffer CreateIndexBuffer(IndexType type, int numIndices, BufferUsage usage)
        {
            return new HardwareIndexBuffer(type, numIndices, usage);
        }
    }

    /// <summary>One element of a vertex: its source buffer, offset, type and meaning.</summary>
    public class VertexElement
    {
        private readonly short source;
        private readonly int offset;
        private readonly VertexElementType type;

        public VertexElement(short source, int offset, VertexElementType type)
        {
            this.source = source;
            this.offset = offset;
            this.type = type;
        }

        public short Source { get { return source; } }
        public int Offset { get { return offset; } }
        public int Size { get { return GetTypeSize(type); } }

        /// <summary>The size in bytes of an element of that type.</summary>
        public static int GetTypeSize(VertexElementType type)
        {
            switch (type)
            {
                case VertexElementType.Float1:
                case VertexElementType.Color:
                    return 4;
                case VertexElementType.Float2:
                    return 8;
                case VertexElementType.Float3:
                    return 12;
                default:
                    return 16;
            }
        }
    }

    /// <summary>The layout of a vertex.</summary>
    public class VertexDeclaration
    {
        private readonly List<VertexElement> elements = new List<VertexElement>();

        /// <summary>
        /// The semantic is dropped, so elements cannot be looked up by meaning as they can in
        /// Axiom.
        /// </summary>
        public VertexElement AddElement(short source, int offset, VertexElementType type, VertexElementSemantic semantic)
        {
            VertexElement element = new VertexElement(source, offset, type);
            elements.Add(element);
            return element;
        }

        /// <summary>The bytes one vertex takes in the given source buffer.</summary>
        public int GetVertexSize(short source)
        {
            int size = 0;
            foreach (VertexElement element in elements)
            {
                if (element.Source == source)
                {
                    // This takes the furthest element end rather than the sum of element sizes
                    // that Axiom uses. The two agree only for tightly packed elements: Float3 at 0
                    // and Float2 at 12 give 20 either way.
                    size = System.Math.Max(size, element.Offset + element.Size);
                }
            }
            return size;
        }
    }

    /// <summary>Which vertex buffer feeds which source index.</summary>
    public class VertexBufferBinding
    {
        private readonly Dictionary<short, HardwareVertexBuffer> bindings = new Dictionary<short, HardwareVertexBuffer>();

        public void SetBinding(short index, HardwareVertexBuffer buffer)
        {
            bindings[index] = buffer;
        }

        public void UnsetAllBindings()
        {
            bindings.Clear();
        }

        public HardwareVertexBuffer GetBuffer(short index)
        {
            return bindings[index];
        }
    }

    public class VertexData
    {
        public VertexDeclaration vertexDeclaration = new VertexDeclaration();
        public VertexBufferBinding vertexBufferBinding = new VertexBufferBinding();
        public int vertexStart;
        public int vertexCount;
    }

    public class IndexData
    {
        public HardwareIndexBuffer indexBuffer;
        public int indexStart;
        public int indexCount;
    }
}
