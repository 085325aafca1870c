// Stand-in for UnityEngine's rendering types. Nothing is drawn: textures hold their pixels where code
// reads or writes them, and the rest are plain holders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class Texture : Object
	{
		internal int w, h;
		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
		public TextureWrapMode wrapMode { get; set; }
		/// <summary>
		/// Gives the instance ID as the pointer, unlike Unity, which returns the graphics API's
		/// native texture handle.
		/// </summary>
		public IntPtr GetNativeTexturePtr() { return new IntPtr(GetInstanceID()); }
	}

	public class Texture2D : Texture
	{
		internal Color32[] pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { w = width; h = height; this.format = format; pixels = new Color32[width * height]; }
		public bool Resize(int width, int height) { w = width; h = height; pixels = new Color32[width * height]; return true; }
		public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
		/// <summary>
		/// Both Apply overloads do nothing here, since the pixels already sit in the array; Unity
		/// uploads them to the GPU.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		/// <summary>Decodes PNG or JPEG; rows are stored bottom first, as Unity does.</summary>
		public bool LoadImage(byte[] data) { return ImageCodec.Decode(data, this); }
		public byte[] EncodeToPNG() { return ImageCodec.EncodePng(this); }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public int antiAliasing { get; set; } = 1;
		public RenderTextureFormat format { get; set; }
		public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth) { this.format = format; }
		public bool Create() { return true; }
		public void Release() { }
		/// <summary>
		/// Every call makes a new texture and ReleaseTemporary keeps nothing, unlike Unity, which
		/// pools temporary textures for reuse.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return new RenderTexture(width, height, depth, format, readWrite); }
		public static void ReleaseTemporary(RenderTexture t) { }
	}

	public class WebCamTexture : Texture
	{
		public bool isPlaying { get; private set; }
		public int videoRotationAngle { get { return 0; } }
		public WebCamTexture() { w = 1280; h = 720; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a shader here, unlike Unity, which returns null for a shader it cannot
		/// find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		readonly HashSet<string> keywords = new HashSet<string>();
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; properties = new Dictionary<string, object>(source.properties); color = source.color; mainTexture = source.mainTexture; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		internal override Object CloneObject() { return new Material(this) { name = name }; }
		public void SetColor(string name, Color value) { properties[name] = value; if (name == "_Color") color = value; }
		public Color GetColor(string name) { object v; return properties.TryGetValue(name, out v) ? (Color)v : name == "_Color" ? color : Color.black; }
		public void SetFloat(string name, float value) { properties[name] = value; }
		public float GetFloat(string name) { object v; return properties.TryGetValue(name, out v) ? (float)v : 0; }
		public void SetInt(string name, int value) { properties[name] = (float)value; }
		public void SetTexture(string name, Texture value) { properties[name] = value; if (name == "_MainTex") mainTexture = value; }
		public void SetMatrix(string name, Matrix4x4 value) { properties[name] = value; }
		public void SetVector(string name, Vector4 value) { properties[name] = value; }
		public Vector4 GetVector(string name) { object v; return properties.TryGetValue(name, out v) ? (Vector4)v : Vector4.zero; }
		public void EnableKeyword(string k) { keywords.Add(k); }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				Vector3 f = Vector3.Cross(vertices[triangles[i + 1]] - vertices[triangles[i]], vertices[triangles[i + 2]] - vertices[triangles[i]]);
				for (int k = 0; k < 3; k++) n[triangles[i + k]] += f;
			}
			normals = Array.ConvertAll(n, v => v.normalized);
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component
	{
		bool _enabled = true;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public Material material { get; set; }
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				Bounds local = f != null && f.mesh != null ? f.mesh.bounds : new Bounds();
				// Moves the mesh box's centre and scales it by lossyScale but ignores rotation,
				// unlike Unity, which gives the world-space box around the rotated mesh.
				return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
			}
		}
	}
	public class MeshRenderer : Renderer { }
	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];
		public bool useWorldSpace { get; set; } = true;
		public void SetWidth(float start, float end) { }
		public void SetColors(Color start, Color end) { }
		public void SetPositions(Vector3[] p) { positions = (Vector3[])p.Clone(); }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; } = true;
		public void Play() { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
	}

	public static class GL
	{
		/// <summary>
		/// Returns the matrix unchanged, unlike Unity, which adapts it to the graphics API in use.
		/// </summary>
		public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) { return proj; }
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}
}
