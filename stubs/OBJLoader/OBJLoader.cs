// Stands in for the OBJLoader script: reads a Wavefront OBJ file into meshes under a GameObject.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads positions (v), texture coordinates (vt), normals (vn) and faces (f), with negative
/// (relative) indices. Each object or group (o, g) becomes a child GameObject with a MeshFilter
/// and a MeshRenderer using baseMaterial. Polygons are split into triangle fans, so they are taken
/// to be convex. Materials (mtllib, usemtl) are not read.
/// OBJ is right-handed and Unity left-handed, so x is mirrored and the winding reversed.
/// </summary>
public static class OBJLoader
{
	public static Material baseMaterial;

	/// <summary>
	/// Lines read between two yields.
	/// </summary>
	private const int LINES_PER_STEP = 1000;

	private class Group
	{
		public string name;
		public List<Vector3> vertices = new List<Vector3>();
		public List<Vector3> normals = new List<Vector3>();
		public List<Vector2> uv = new List<Vector2>();
		public List<int> triangles = new List<int>();
		public Dictionary<string, int> indexOf = new Dictionary<string, int>();
		public bool allNormals = true;
	}

	/// <summary>
	/// Loads the file at path ("file://" allowed) into children of parent, yielding every few
	/// lines so the caller can spread the work over frames.
	/// </summary>
	public static IEnumerator LoadOBJFileAsync(string path, GameObject parent)
	{
		if (path.StartsWith("file://"))
		{
			path = path.Substring("file://".Length);
		}
		if (!File.Exists(path))
		{
			Debug.LogError("OBJLoader: file not found: " + path);
			yield break;
		}

		List<Vector3> positions = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		Group group = new Group();
		group.name = Path.GetFileNameWithoutExtension(path);
		int lineCount = 0;

		using (StreamReader reader = new StreamReader(path))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (++lineCount % LINES_PER_STEP == 0)
				{
					yield return null;
				}

				string[] parts = line.Trim().Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0)
				{
					continue;
				}

				switch (parts[0])
				{
					case "v":
						positions.Add(new Vector3(-ParseFloat(parts, 1), ParseFloat(parts, 2), ParseFloat(parts, 3)));
						break;
					case "vn":
						normals.Add(new Vector3(-ParseFloat(parts, 1), ParseFloat(parts, 2), ParseFloat(parts, 3)));
						break;
					case "vt":
						uvs.Add(new Vector2(ParseFloat(parts, 1), ParseFloat(parts, 2)));
						break;
					case "o":
					case "g":
						if (group.triangles.Count > 0)
						{
							BuildGameObject(group, parent);
						}
						group = new Group();
						group.name = parts.Length > 1 ? string.Join(" ", parts, 1, parts.Length - 1) : "default";
						break;
					case "f":
						if (parts.Length < 4)
						{
							break;
						}
						int[] corners = new int[parts.Length - 1];
						for (int i = 1; i < parts.Length; i++)
						{
							corners[i - 1] = AddCorner(group, parts[i], positions, normals, uvs);
						}
						// Fan from the first corner; the reversed order mirrors the winding.
						for (int i = 1; i < corners.Length - 1; i++)
						{
							group.triangles.Add(corners[0]);
							group.triangles.Add(corners[i + 1]);
							group.triangles.Add(corners[i]);
						}
						break;
				}
			}
		}

		if (group.triangles.Count > 0)
		{
			BuildGameObject(group, parent);
		}
	}

	/// <summary>
	/// Returns the group's vertex for one "v", "v/vt", "v//vn" or "v/vt/vn" corner, adding it
	/// the first time that combination is seen.
	/// </summary>
	private static int AddCorner(Group group, string corner, List<Vector3> positions, List<Vector3> normals, List<Vector2> uvs)
	{
		int index;
		if (group.indexOf.TryGetValue(corner, out index))
		{
			return index;
		}

		string[] refs = corner.Split('/');
		int v = ResolveIndex(refs[0], positions.Count);
		int vt = refs.Length > 1 ? ResolveIndex(refs[1], uvs.Count) : -1;
		int vn = refs.Length > 2 ? ResolveIndex(refs[2], normals.Count) : -1;

		index = group.vertices.Count;
		group.vertices.Add(v >= 0 && v < positions.Count ? positions[v] : Vector3.zero);
		group.uv.Add(vt >= 0 && vt < uvs.Count ? uvs[vt] : Vector2.zero);
		if (vn >= 0 && vn < normals.Count)
		{
			group.normals.Add(normals[vn]);
		}
		else
		{
			group.normals.Add(Vector3.zero);
			group.allNormals = false;
		}
		group.indexOf[corner] = index;
		return index;
	}

	/// <summary>
	/// OBJ indices count from 1; negative ones count back from the last element read.
	/// An empty reference gives -1.
	/// </summary>
	private static int ResolveIndex(string reference, int count)
	{
		int i;
		if (!int.TryParse(reference, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
		{
			return -1;
		}
		return i < 0 ? count + i : i - 1;
	}

	private static float ParseFloat(string[] parts, int i)
	{
		float f;
		if (i < parts.Length && float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out f))
		{
			return f;
		}
		return 0f;
	}

	private static void BuildGameObject(Group group, GameObject parent)
	{
		Mesh mesh = new Mesh();
		mesh.name = group.name;
		mesh.vertices = group.vertices.ToArray();
		mesh.uv = group.uv.ToArray();
		mesh.triangles = group.triangles.ToArray();
		if (group.allNormals)
		{
			mesh.normals = group.normals.ToArray();
		}
		else
		{
			mesh.RecalculateNormals();
		}
		mesh.RecalculateBounds();

		GameObject child = new GameObject(group.name);
		child.transform.SetParent(parent.transform, false);
		child.AddComponent<MeshFilter>().mesh = mesh;
		child.AddComponent<MeshRenderer>().material = baseMaterial;
	}
}
