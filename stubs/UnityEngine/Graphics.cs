// Stand-in for UnityEngine's rendering side (Unity engine): GraphicsBuffer, ComputeBuffer, textures, ComputeShader, Graphics, Material, Gradient, Gizmos, GUI scopes and Resources; nothing is drawn, buffers keep their bytes and shaders record their calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>The bytes of a GPU buffer: count elements of stride bytes each.</summary>
    internal sealed class GpuMemory
    {
        private byte[] _bytes;

        public GpuMemory(int count, int stride, string kind)
        {
            if (count <= 0)
            {
                throw new ArgumentException($"Attempting to create a zero length {kind}", nameof(count));
            }

            if (stride <= 0)
            {
                throw new ArgumentException($"{kind} stride must be positive", nameof(stride));
            }

            Count = count;
            Stride = stride;
            _bytes = new byte[count * stride];
        }

        public int Count { get; }
        public int Stride { get; }
        public bool IsValid => _bytes != null;

        public void Release() => _bytes = null;

        public void Write<T>(ReadOnlySpan<T> data, int managedStart, int bufferStart, int count) where T : struct =>
            MemoryMarshal.AsBytes(data.Slice(managedStart, count)).CopyTo(Range<T>(data.Length, managedStart, bufferStart, count));

        public void Read<T>(Span<T> data, int managedStart, int bufferStart, int count) where T : struct =>
            Range<T>(data.Length, managedStart, bufferStart, count).CopyTo(MemoryMarshal.AsBytes(data.Slice(managedStart, count)));

        private Span<byte> Range<T>(int managedLength, int managedStart, int bufferStart, int count)
        {
            if (_bytes == null)
            {
                throw new ObjectDisposedException("buffer", "The buffer has been released.");
            }

            int size = Unsafe.SizeOf<T>();
            if (size != Stride)
            {
                throw new ArgumentException($"The element size of {typeof(T).Name} ({size} bytes) does not match the buffer stride ({Stride} bytes).");
            }

            if (managedStart < 0 || bufferStart < 0 || count < 0 || managedStart + count > managedLength || bufferStart + count > Count)
            {
                throw new ArgumentOutOfRangeException(nameof(count),
                    $"Bad indices/count arguments (managedBufferStartIndex:{managedStart} computeBufferStartIndex:{bufferStart} count:{count})");
            }

            return _bytes.AsSpan(bufferStart * Stride, count * Stride);
        }
    }

    public sealed class GraphicsBuffer
    {
        [Flags]
        public enum Target
        {
            Structured = 16
        }

        private readonly GpuMemory _memory;

        /// <summary>
        /// The target argument is ignored here, so every buffer acts the same whatever it is made
        /// for; in Unity the target sets how the buffer may be bound.
        /// </summary>
        public GraphicsBuffer(Target target, int count, int stride)
        {
            _memory = new GpuMemory(count, stride, "graphics buffer");
        }

        public int count => _memory.Count;
        public int stride => _memory.Stride;
        public bool IsValid() => _memory.IsValid;
        public void SetData<T>(T[] data) where T : struct => _memory.Write<T>(data, 0, 0, data.Length);
        public void SetData<T>(List<T> data) where T : struct => _memory.Write<T>(CollectionsMarshal.AsSpan(data), 0, 0, data.Count);
        public void GetData<T>(T[] data) where T : struct => _memory.Read<T>(data, 0, 0, data.Length);
        public void Release() => _memory.Release();
    }

    public sealed class ComputeBuffer : IDisposable
    {
        private readonly GpuMemory _memory;

        public ComputeBuffer(int count, int stride)
        {
            _memory = new GpuMemory(count, stride, "compute buffer");
        }

        public int count => _memory.Count;
        public int stride => _memory.Stride;
        public bool IsValid() => _memory.IsValid;
        public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct =>
            _memory.Write<T>(CollectionsMarshal.AsSpan(data), managedBufferStartIndex, computeBufferStartIndex, count);
        public void Dispose() => _memory.Release();
    }

    public enum RenderTextureFormat
    {
        Default = 7, ARGBFloat = 11
    }

    public class Texture : Object
    {
        protected Texture()
        {
        }

        public virtual int width { get; set; }
        public virtual int height { get; set; }

        /// <summary>Host side: the texture that Graphics.CopyTexture last copied into this one.</summary>
        public Texture CopiedFrom { get; internal set; }
    }

    public class RenderTexture : Texture
    {
        private bool _created;

        /// <summary>
        /// The depth argument is ignored and no depth buffer is made; Unity uses it to give the
        /// texture a depth buffer of that many bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }
        /// <summary>
        /// Allocates nothing and always returns true; it only sets the flag that IsCreated reads,
        /// where Unity creates the texture on the GPU.
        /// </summary>
        public bool Create() => _created = true;
        public bool IsCreated() => _created;
    }

    /// <summary>Records what it is given; kernels are read from the "#pragma kernel" lines of its source.</summary>
    public sealed class ComputeShader : Object
    {
        /// <summary>Host side: the .compute source it was loaded from.</summary>
        public string text { get; set; } = "";
        public readonly Dictionary<string, int> Ints = new Dictionary<string, int>();
        public readonly Dictionary<(int kernel, string name), Texture> Textures = new Dictionary<(int, string), Texture>();
        public readonly Dictionary<(int kernel, string name), ComputeBuffer> Buffers = new Dictionary<(int, string), ComputeBuffer>();
        public readonly List<(int kernel, int x, int y, int z)> Dispatches = new List<(int, int, int, int)>();

        public List<string> kernels
        {
            get
            {
                var names = new List<string>();
                foreach (string line in text.Split('\n'))
                {
                    string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 3 && parts[0] == "#pragma" && parts[1] == "kernel")
                    {
                        names.Add(parts[2]);
                    }
                }

                return names;
            }
        }

        public void SetInt(string name, int val) => Ints[name] = val;
        public void SetTexture(int kernelIndex, string name, Texture texture) => Textures[(CheckKernel(kernelIndex), name)] = texture;
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => Buffers[(CheckKernel(kernelIndex), name)] = buffer;

        /// <summary>
        /// Runs nothing. It logs an error for each buffer bound to this kernel that is null or
        /// released, then adds the call to Dispatches. In Unity the kernel runs on the GPU.
        /// </summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            CheckKernel(kernelIndex);
            foreach (KeyValuePair<(int kernel, string name), ComputeBuffer> bound in Buffers)
            {
                if (bound.Key.kernel == kernelIndex && (bound.Value == null || !bound.Value.IsValid()))
                {
                    Debug.LogError($"Compute shader ({name}): Property ({bound.Key.name}) at kernel index ({kernelIndex}) is not set");
                }
            }

            Dispatches.Add((kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ));
        }

        private int CheckKernel(int kernelIndex)
        {
            int count = kernels.Count;
            return kernelIndex >= 0 && (count == 0 || kernelIndex < count)
                ? kernelIndex
                : throw new ArgumentException($"Kernel index ({kernelIndex}) out of range");
        }
    }

    public static class Graphics
    {
        /// <summary>Host side: how many copies CopyTexture has made.</summary>
        public static int CopyCount;

        /// <summary>
        /// Copies no pixels. When the sizes match it only sets dst.CopiedFrom and counts the copy,
        /// where Unity copies the texture data on the GPU.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null)
            {
                throw new ArgumentNullException(src == null ? nameof(src) : nameof(dst));
            }

            if (src.width != dst.width || src.height != dst.height)
            {
                Debug.LogError($"Graphics.CopyTexture called with mismatching texture sizes (src {src.width}x{src.height} dst {dst.width}x{dst.height})");
                return;
            }

            dst.CopiedFrom = src;
            CopyCount++;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        /// <summary>Host side: Unity needs a shader; here a material can start empty.</summary>
        public Material()
        {
        }

        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;
    }

    /// <summary>A blend between two colours; a new gradient is white from 0 to 1, as Unity's is.</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private Color _start = Color.white;
        [SerializeField] private Color _end = Color.white;

        /// <summary>
        /// Blends straight between two fixed colours, both white, so every time gives white;
        /// Unity's gradient evaluates its own colour and alpha keys.
        /// </summary>
        public Color Evaluate(float time) => Color.Lerp(_start, _end, time);
    }

    /// <summary>Draws nothing; DrawCount counts the draw calls for a host.</summary>
    public static class Gizmos
    {
        public static int DrawCount;
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawSphere(Vector3 center, float radius) => DrawCount++;
        public static void DrawWireSphere(Vector3 center, float radius) => DrawCount++;
        public static void DrawLine(Vector3 from, Vector3 to) => DrawCount++;
        public static void DrawWireCube(Vector3 center, Vector3 size) => DrawCount++;
    }

    public class GUI
    {
        private static int s_groupDepth;

        /// <summary>
        /// The position is ignored and only the nesting depth is counted; Unity clips the controls
        /// drawn inside the group to it and offsets them.
        /// </summary>
        public static void BeginGroup(Rect position) => s_groupDepth++;

        public static void EndGroup()
        {
            if (s_groupDepth == 0)
            {
                Debug.LogError("You are popping more GUIClips than you are pushing. Make sure they are balanced.");
                return;
            }

            s_groupDepth--;
        }

        public abstract class Scope : IDisposable
        {
            private bool _disposed;

            protected abstract void CloseScope();

            public void Dispose()
            {
                if (!_disposed)
                {
                    _disposed = true;
                    CloseScope();
                }
            }
        }

        public class GroupScope : Scope
        {
            public GroupScope(Rect position) => BeginGroup(position);
            protected override void CloseScope() => EndGroup();
        }
    }

    /// <summary>
    /// Loads assets by path from every folder named Resources below the project's src/ folder (the
    /// project root is the first folder holding both src and stubs, found above the current
    /// directory or the program's folder). A .compute file loads as a ComputeShader.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            string root = FindProjectRoot();
            if (root == null || string.IsNullOrEmpty(path))
            {
                return null;
            }

            string wanted = path.Replace('\\', '/');
            foreach (string folder in Directory.EnumerateDirectories(Path.Combine(root, "src"), "Resources", SearchOption.AllDirectories))
            {
                foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string relative = Path.ChangeExtension(Path.GetRelativePath(folder, file), null).Replace('\\', '/');
                    if (file.EndsWith(".meta") || !string.Equals(relative, wanted, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (!s_loaded.TryGetValue(file, out Object asset) || asset == null)
                    {
                        asset = LoadFile(file);
                        s_loaded[file] = asset;
                    }

                    if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
                    {
                        return asset;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only .compute files become assets, and every other file loads as null. Unity also loads
        /// textures, materials and other asset types from Resources.
        /// </summary>
        private static Object LoadFile(string file) => Path.GetExtension(file).ToLowerInvariant() switch
        {
            ".compute" => new ComputeShader { name = Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file) },
            _ => null
        };

        private static string FindProjectRoot()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "src")) && Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    {
                        return dir.FullName;
                    }
                }
            }

            return null;
        }
    }
}
