/*
 * Turns an OBJ or STL mesh file into a 3D grid of WorldInfo cells, and builds placement matrices
 * for the cells on its surface. The public Voxelize picks an importer by file extension. The
 * importer fills the static vertex, triangle, UV and material lists, and the private Voxelize
 * reads those lists. It scales the model into the grid, samples every triangle into Surface cells,
 * flood-fills the outside, and adds skin and floor cells. Because the lists are static, each
 * import replaces what the previous call left, and GetTransformFor and LoadTGA work on the results
 * per cell and per material.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using Parabox;
using Parabox.Stl;

using Studio.Common;
using Studio.Application.Utility;

/// <summary>
/// Cell classification used in the grid. Voxelize marks cells crossed by a triangle as Surface,
/// empty cells reachable from the grid corner as Outside, and the skin and floor cells it adds as
/// ESurface. The numeric value is the first digit of WorldInfo.ToString.
/// </summary>
public enum WorldStateT
{
    None = 0,
    Surface = 1,
    ESurface = 2,
    Inside = 3,
    Outside = 4,
}
/// <summary>
/// Axis and sign of a cell's dominant normal component. None means it has not been derived yet, and
/// the ordinal value is the second digit of WorldInfo.ToString.
/// </summary>
public enum NormalDirectionT
{
    None = 0
    , XPlus
    , XMinus
    , YPlus
    , YMinus
    , ZPlus
    , ZMinus
}
/// <summary>
/// Per-cell record of the voxel grid. It holds the state and, for Surface cells, the summed normal
/// of every triangle sample that fell in the cell, the averaged texture color, and which of three
/// sub-cell positions were hit along each axis.
/// </summary>
public class WorldInfo
{
    public WorldInfo(WorldStateT state)
    {
        this.state = state;
    }
    public WorldInfo(WorldStateT state, Vector3 normal)
    {
        this.state = state;
        this.normalVector = normal;
    }
    /// <summary>
    /// Starts a record from its first sample. depth holds one bucket index per axis, and each must
    /// be 0, 1 or 2. The first color counts as one sample, so later combine calls average against
    /// it.
    /// </summary>
    public WorldInfo(WorldStateT state, Vector3 normal, int[] depth, Color color)
    {
        this.state = state;
        this.normalVector = normal;
        Depth = new bool[3, 3];
        Depth[0, depth[0]] = true;
        Depth[1, depth[1]] = true;
        Depth[2, depth[2]] = true;
        this.color = color;
        colorCombiningCount = 1;
    }
    public WorldStateT state;
    /// <summary>
    /// Cached result of GetNormalDirectionT; None means not yet derived.
    /// </summary>
    NormalDirectionT normalDirection;
    /// <summary>
    /// Sum, not average, of the sample normals; only its direction matters to GetNormalDirectionT.
    /// </summary>
    Vector3 normalVector;
    /// <summary>
    /// Derived on first read and kept afterwards, so normals that combine adds after that read no
    /// longer change it. A zero vector resolves to XMinus, because x equals the maximum 0 and 0 is
    /// not positive.
    /// </summary>
    public NormalDirectionT NormalDirection
    {
        get
        {
            if (normalDirection == NormalDirectionT.None)
            {
                normalDirection = GetNormalDirectionT(ref normalVector);
            }
            return normalDirection;
        }
        set
        {
            normalDirection = value;
        }
    }
    /// <summary>
    /// Picks the component with the largest magnitude and reports its axis and sign, testing x
    /// before y before z on ties. Example: (0.2, -0.9, 0.5) gives max 0.5 and min -0.9. Since |0.5|
    /// &lt; |-0.9| the target becomes -0.9; x does not equal it, y does, and the negative value
    /// yields YMinus.
    /// </summary>
    NormalDirectionT GetNormalDirectionT(ref Vector3 normalVector)
    {
        NormalDirectionT normalDirection = NormalDirectionT.None;
        float max = Mathf.Max(normalVector.x, normalVector.y, normalVector.z);
        float min = Mathf.Min(normalVector.x, normalVector.y, normalVector.z);
        if (Mathf.Abs(max) < Mathf.Abs(min))
        {
            max = min;
        }
        if (normalVector.x == max)
        {
            if (max > 0)
            {
                normalDirection = NormalDirectionT.XPlus;
            }
            else
            {
                normalDirection = NormalDirectionT.XMinus;
            }
        }
        else if (normalVector.y == max)
        {
            if (max > 0)
            {
                normalDirection = NormalDirectionT.YPlus;
            }
            else
            {
                normalDirection = NormalDirectionT.YMinus;
            }
        }
        else if (normalVector.z == max)
        {
            if (max > 0)
            {
                normalDirection = NormalDirectionT.ZPlus;
            }
            else
            {
                normalDirection = NormalDirectionT.ZMinus;
            }
        }
        return normalDirection;
    }
    /// <summary>
    /// Running mean of the sample colors, kept by combine.
    /// </summary>
    public Color color;
    /// <summary>
    /// Number of samples averaged into color. It is zero for records built without a color, so the
    /// first combine on them takes the incoming color outright.
    /// </summary>
    int colorCombiningCount = 0;
    /// <summary>
    /// Depth[axis, bucket] is true when any sample landed in that bucket of the cell along that
    /// axis (axis 0 = x, 1 = y, 2 = z; bucket 0 low, 1 middle, 2 high). It stays null for records
    /// built with the shorter constructors until combine creates it.
    /// </summary>
    public bool[,] Depth;
    /// <summary>
    /// Merges one more triangle sample into the cell. A sample whose state differs from this
    /// record's state is ignored entirely, leaving normal, depth and color untouched.
    /// </summary>
    public void combine(WorldStateT state, Vector3 normalVector, int[] depth, Color color)
    {
        if (this.state != state)
        {
            return;
        }
        this.normalVector += normalVector;
        if (Depth == null)
        {
            Depth = new bool[3, 3];
        }
        Depth[0, depth[0]] = true;
        Depth[1, depth[1]] = true;
        Depth[2, depth[2]] = true;
        colorCombiningCount++;
        // Incremental mean: with n samples the old color keeps weight (n-1)/n and the new one 1/n.
        // Example: the third sample gives ratio 2/3, so a red average and a blue sample become
        // two-thirds red and one-third blue.
        float ratio = (1.0f * (colorCombiningCount - 1)) / colorCombiningCount;
        // The three-argument Color constructor sets alpha to 1, so any alpha in the samples is
        // dropped.
        this.color = new Color
        (
            this.color.r * ratio + color.r * (1 - ratio),
            this.color.g * ratio + color.g * (1 - ratio),
            this.color.b * ratio + color.b * (1 - ratio)
        );
    }
    /// <summary>
    /// Builds a short code from three parts: the state number, the direction number, then a 0 to 7
    /// mask of the Depth buckets on the normal's axis (bucket 0 = 1, bucket 1 = 2, bucket 2 = 4).
    /// Example: a Surface cell facing YPlus with buckets 1 and 2 set on axis 1 gives 1, 3 and 6,
    /// that is 136. Reading NormalDirection here also caches the direction.
    /// </summary>
    public override string ToString()
    {
        switch (NormalDirection)
        {
            case NormalDirectionT.None:
                return (((int)state).ToString() + ((int)NormalDirection).ToString() + "0");
            case NormalDirectionT.XPlus:
            case NormalDirectionT.XMinus:
                return (((int)state).ToString()
                    + ((int)NormalDirection).ToString()
                    + (((Depth[0, 0] ? 1 : 0) + (Depth[0, 1] ? 2 : 0) + (Depth[0, 2] ? 4 : 0))).ToString());
            case NormalDirectionT.YPlus:
            case NormalDirectionT.YMinus:
                return (((int)state).ToString()
                   + ((int)NormalDirection).ToString()
                   + ((Depth[1, 0] ? 1 : 0) + (Depth[1, 1] ? 2 : 0) + (Depth[1, 2] ? 4 : 0)).ToString());
            case NormalDirectionT.ZPlus:
            case NormalDirectionT.ZMinus:
                return (((int)state).ToString()
                  + ((int)NormalDirection).ToString()
                  + ((Depth[2, 0] ? 1 : 0) + (Depth[2, 1] ? 2 : 0) + (Depth[2, 2] ? 4 : 0)).ToString());
            default:
                return (((int)state).ToString() + ((int)NormalDirection).ToString() + "0");

        }
    }
    /// <summary>
    /// Copies state, summed normal and color, and builds a fresh Depth array element by element, so
    /// later changes to either Depth do not reach the other. The cached direction is not copied; it
    /// is derived again from the copied normal.
    /// </summary>
    public WorldInfo Clone()
    {
        var clone = new WorldInfo(state);
        clone.normalVector = this.normalVector;
        clone.color = this.color;
        clone.Depth = new bool[3, 3];
        for (int x = 0; x < 3; x++)
        {
            for (int y = 0; y < 3; y++)
            {
                clone.Depth[x, y] = this.Depth[x, y];
            }
        }
        return clone;
    }
}
/// <summary>
/// Static import and voxelization routines. The fields below hold the mesh of the most recent
/// import and are read by the private Voxelize.
/// </summary>
public class Import3DModel {

    /// <summary>
    /// Model-space vertex positions after the import's axis remap.
    /// </summary>
    static List<Vector3> vertexList = null;
    /// <summary>
    /// Flat list of indices into vertexList, three per triangle.
    /// </summary>
    static List<int> triangleList = null;
    /// <summary>
    /// UV index per triangle corner, parallel to triangleList, with -1 marking a corner without UV.
    /// Only the OBJ importer adds to it.
    /// </summary>
    static List<int> textureMapList = null;
    /// <summary>
    /// Diffuse texture per material name, filled from the OBJ's .mtl file.
    /// </summary>
    static Dictionary<string, Texture2D> texture2DDic = null;

    /// <summary>
    /// Material name per triangle corner, parallel to triangleList.
    /// </summary>
    static List<string> triangleToMaterialNameList = null;
    /// <summary>
    /// OBJ texture coordinates in file order, indexed by textureMapList.
    /// </summary>
    static List<Vector2> textureUVList = null;


    /// <summary>
    /// Chooses the importer by case-insensitive extension, then voxelizes the imported lists; a
    /// missing file or another extension imports nothing. worldSize sets the grid's x and z size
    /// before a margin is added. skinThickness and floorThickness control the extra ESurface cells.
    /// </summary>
    public static WorldInfo[,,] Voxelize(string filePath, int worldSize = 30, int skinThickness = 1, int floorThickness = 3, bool studUpModel = false, int upDirection = 1)
    {
        if (filePath != null && File.Exists(filePath))
        {
            if (filePath.ToLower().EndsWith(".obj"))
            {
                importObj(filePath, studUpModel, upDirection);
            }
            else if (filePath.ToLower().EndsWith(".stl"))
            {
                importSTL(filePath, studUpModel, upDirection);
            }
        }
        // vertexList stays null until an importer has run; in that case there is nothing to
        // voxelize and null is returned.
        if (vertexList == null)
        {
            return null;
        }

        return Voxelize(worldSize, skinThickness, floorThickness, studUpModel);
    }
    /// <summary>
    /// Loads every mesh of the STL file with the STL importer (right-handed, Y up), remaps axes by
    /// upDirection and appends all meshes into the shared lists. No UV or material data is
    /// produced, so Voxelize colors every cell white.
    /// </summary>
    static void importSTL(string filePath, bool studUpModel = false, int upDirection = 1)
    {
        vertexList = new List<Vector3>();
        triangleList = new List<int>();
        textureMapList = new List<int>();
        textureUVList = new List<Vector2>();
        triangleToMaterialNameList = new List<string>();
        var meshes = Importer.Import(filePath, CoordinateSpace.Right, UpAxis.Y, false);
        int vertexIndex = 0;
        foreach (var mesh in meshes)
        {
            // Each mesh's triangle indices are local to that mesh, so they are shifted by the
            // number of vertices already collected. Example: a second mesh after 120 vertices
            // turns its index 0 into 120.
            vertexIndex = vertexList.Count;
            var vertices_src = mesh.vertices;
            // Cases 0 to 5 each move one source axis into Y and divide that new Y by 1.2, negating
            // the remapped axes for 3 to 5; any other value leaves the vertices unchanged.
            // Example: case 2 turns (1, 2, 3) into (1, 2.5, 2).
            switch (upDirection)
            {
                case 0:
                    for (int i = 0; i < vertices_src.Length; i++)
                    {
                        vertices_src[i] = new Vector3(vertices_src[i].y, vertices_src[i].x / 1.2f, vertices_src[i].z);
                    }
                    break;
                case 1:
                    for (int i = 0; i < vertices_src.Length; i++)
                    {
                        vertices_src[i] = new Vector3(vertices_src[i].x, vertices_src[i].y / 1.2f, vertices_src[i].z);
                    }
                    break;
                case 2:
                    for (int i = 0; i < vertices_src.Length; i++)
                    {
                        vertices_src[i] = new Vector3(vertices_src[i].x, vertices_src[i].z / 1.2f, vertices_src[i].y);
                    }
                    break;
                case 3:
                    for (int i = 0; i < vertices_src.Length; i++)
                    {
                        vertices_src[i] = new Vector3(-vertices_src[i].y, -vertices_src[i].x / 1.2f, vertices_src[i].z);
                    }
                    break;
                case 4:
                    for (int i = 0; i < vertices_src.Length; i++)
                    {
                        vertices_src[i] = new Vector3(-vertices_src[i].x, -vertices_src[i].y / 1.2f, vertices_src[i].z);
                    }
                    break;
                case 5:
                    for (int i = 0; i < vertices_src.Length; i++)
                    {
                        vertices_src[i] = new Vector3(-vertices_src[i].x, -vertices_src[i].z / 1.2f, vertices_src[i].y);
                    }
                    break;
            }

            vertexList.AddRange(vertices_src);
            var triangles = mesh.triangles;
            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] += vertexIndex;
            }
            triangleList.AddRange(triangles);
        }
    }
    /// <summary>
    /// Parses the OBJ text line by line into the shared lists and splits faces into triangles. It
    /// then reads the matching .mtl file for diffuse textures.
    /// </summary>
    static void importObj(string filePath, bool studUpModel = false, int upDirection = 1) {
        string[] lines = null;

        lines = File.ReadAllLines(filePath);

        vertexList = new List<Vector3>();
        triangleList = new List<int>();
        textureMapList = new List<int>();
        textureUVList = new List<Vector2>();
        triangleToMaterialNameList = new List<string>();
        // Material for the faces that follow; faces before any usemtl line get the empty name.
        string materialName = "";
        foreach (string line in lines)
        {
            if (line.StartsWith("usemtl "))
            {
                materialName = line.Substring(7);
            }

            if (line.StartsWith("v "))
            {
                // Only the first three numbers are used, so a w value or trailing vertex colors
                // are ignored, and a line with fewer than three is skipped. The invariant culture
                // makes a decimal point parse the same on every system locale.
                string[] vertice_src = line.Substring(1).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (vertice_src.Length >= 3)
                {
                    float[] f = new float[3];
                    for (int i = 0; i < 3; i++)
                    {
                        f[i] = float.Parse(vertice_src[i], CultureInfo.InvariantCulture);
                    }
                    // With studUpModel the remap matches importSTL's cases 0 to 5, including
                    // dividing the new Y by 1.2. Without it, only 1 (unchanged) and 2 (y and z
                    // swapped) are distinct, and every other value swaps x and y.
                    if (studUpModel)
                    {
                        if (upDirection == 1)
                        {
                            vertexList.Add(new Vector3(f[0], f[1] / 1.2f, f[2]));
                        }
                        else if (upDirection == 2)
                        {
                            vertexList.Add(new Vector3(f[0], f[2] / 1.2f, f[1]));
                        }
                        else if (upDirection == 0)
                        {
                            vertexList.Add(new Vector3(f[1], f[0] / 1.2f, f[2]));
                        }
                        else if (upDirection == 4)
                        {
                            vertexList.Add(new Vector3(-f[0], -f[1] / 1.2f, f[2]));
                        }
                        else if (upDirection == 5)
                        {
                            vertexList.Add(new Vector3(-f[0], -f[2] / 1.2f, f[1]));
                        }
                        else if (upDirection == 3)
                        {
                            vertexList.Add(new Vector3(-f[1], -f[0] / 1.2f, f[2]));
                        }
                    }
                    else
                    {
                        if (upDirection == 1)
                        {
                            vertexList.Add(new Vector3(f[0], f[1], f[2]));
                        }
                        else if (upDirection == 2)
                        {
                            vertexList.Add(new Vector3(f[0], f[2], f[1]));
                        }
                        else
                        {
                            vertexList.Add(new Vector3(f[1], f[0], f[2]));
                        }
                    }
                }
            }
            else if (line.StartsWith("vt "))
            {
                // Only u and v are kept; a third w component is ignored.
                string[] textureUV_src = line.Substring(2).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (textureUV_src.Length >= 2)
                {
                    textureUVList.Add(new Vector2(float.Parse(textureUV_src[0], CultureInfo.InvariantCulture), float.Parse(textureUV_src[1], CultureInfo.InvariantCulture)));
                }
            }
            else if (line.StartsWith("f "))
            {
                // Tokens must be separated by single spaces. Empty entries are kept, so a doubled
                // space yields an empty token, int.Parse throws on it, and the face goes to the
                // catch below.
                string[] triangle_src = line.Substring(1).Trim().Split(' ');
                try
                {
                    if (triangle_src.Length >= 3)
                    {
                        int[] f = new int[triangle_src.Length];
                        int[] t = new int[triangle_src.Length];

                        // Each token is v, v/vt or v/vt/vn. When vt is absent or empty, as in
                        // v//vn, t keeps 0, which the next loop turns into -1, the value Voxelize
                        // treats as no UV.
                        for (int i = 0; i < triangle_src.Length; i++)
                        {
                            string[] tri_src = triangle_src[i].Split('/');
                            if (tri_src.Length >= 3)
                            {
                                f[i] = int.Parse(tri_src[0]);
                                t[i] = 0;
                                int.TryParse(tri_src[1], out t[i]);

                            }
                            else if (tri_src.Length == 2)
                            {
                                f[i] = int.Parse(tri_src[0]);
                                t[i] = 0;
                                int.TryParse(tri_src[1], out t[i]);
                            }
                            else
                            {
                                f[i] = int.Parse(triangle_src[i]);
                            }
                        }

                        // OBJ indices are 1-based, and negative ones count back from the end of
                        // the list read so far. Example: with 10 vertices read, 3 becomes 2 and -1
                        // becomes 9.
                        for (int i = 0; i < triangle_src.Length; i++)
                        {
                            if (f[i] < 0)
                            {
                                f[i] = vertexList.Count + f[i];
                            }
                            else
                            {
                                f[i] -= 1;
                            }
                            if (t[i] < 0)
                            {
                                t[i] = textureUVList.Count + t[i];
                            }
                            else
                            {
                                t[i] -= 1;
                            }
                        }

                        // Triangles and quads are fanned from the first corner: a quad f0 f1 f2 f3
                        // becomes (f0, f1, f2) and (f0, f2, f3). Each corner is added with its
                        // material name and UV index.
                        if (triangle_src.Length <= 4)
                        {
                            for (int i = 3; i <= triangle_src.Length; i++)
                            {
                                triangleToMaterialNameList.Add(materialName);
                                triangleList.Add(f[0]);
                                triangleToMaterialNameList.Add(materialName);
                                triangleList.Add(f[1 + i - 3]);
                                triangleToMaterialNameList.Add(materialName);
                                triangleList.Add(f[2 + i - 3]);

                                textureMapList.Add(t[0]);
                                textureMapList.Add(t[1 + i - 3]);
                                textureMapList.Add(t[2 + i - 3]);
                            }
                        }
                        else
                        {
                            // Larger polygons are triangulated from their corner positions. The
                            // returned values are used as positions in this face's corner list and
                            // mapped back to global vertex and UV indices.
                            Vector3[] vector3List = new Vector3[triangle_src.Length];
                            int[] indexList = new int[triangle_src.Length];
                            for (int i = 0; i < triangle_src.Length; i++)
                            {
                                vector3List[i] = vertexList[f[i]];
                                indexList[i] = f[i];
                            }
                            int[] points = Poly2Mesh.Triangulate(vector3List);
                            for (int i = 0; i < points.Length; i++)
                            {
                                triangleList.Add(indexList[points[i]]);
                                triangleToMaterialNameList.Add(materialName);
                                textureMapList.Add(t[points[i]]);
                            }
                        }
                    }
                }
                catch
                {
                    // Any parse or index failure in a face logs the face's line and continues with
                    // the next line.
                    Debug.Log(line);
                }
            }
        }

        // The .mtl file is looked for beside the OBJ with the same base name, for example
        // models/car.obj gives models/car.mtl.
        string mtlFile = filePath.Replace(Path.GetFileName(filePath), Path.GetFileNameWithoutExtension(filePath) + ".mtl");
        string mapKdValue = null;
        if (File.Exists(mtlFile))
        {
            // texture2DDic is recreated only when a .mtl file exists.
            texture2DDic = new Dictionary<string, Texture2D>();
            lines = File.ReadAllLines(mtlFile);
            if (lines != null)
            {
                foreach (string line in lines)
                {
                    // Sets the material that the following map_Kd line belongs to; Substring(7)
                    // drops the keyword and its space.
                    if (line.StartsWith("newmtl"))
                    {
                        materialName = line.Substring(7);
                    }
                    if (line.StartsWith("map_Kd"))
                    {
                        // The texture path is taken as relative to the OBJ's directory, by putting
                        // it in place of the OBJ's file name.
                        mapKdValue = line.Substring(7);
                        mapKdValue = filePath.Replace(Path.GetFileName(filePath), mapKdValue);
                        Texture2D texture = null;
                        // The loader depends on the extension. BMP goes through BMPLoader, and TGA
                        // through LoadTGA, which gives null on failure and is then skipped.
                        // Anything else goes through Texture2D.LoadImage, which resizes the 1x1
                        // texture. Dictionary.Add throws when a material name gets a texture
                        // twice.
                        if (mapKdValue.ToLower().EndsWith(".bmp") && File.Exists(mapKdValue))
                        {
                            texture = new BMPLoader().LoadBMP(File.ReadAllBytes(mapKdValue)).ToTexture2D();
                            texture2DDic.Add(materialName, texture);
                        }
                        else if (mapKdValue.ToLower().EndsWith(".tga"))
                        {
                            Texture2D image = LoadTGA(mapKdValue);
                            if (image != null)
                            {
                                texture2DDic.Add(materialName, image);
                            }
                        }
                        else if (File.Exists(mapKdValue))
                        {
                            texture = new Texture2D(1, 1);
                            texture.LoadImage(File.ReadAllBytes(mapKdValue));
                            texture2DDic.Add(materialName, texture);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Scales the imported model into a grid, rasterizes each triangle into Surface cells, then
    /// optionally marks outside space, a skin of ESurface cells inside the surface, and a solid
    /// floor. The order matters: the flood fill uses Surface cells as walls, the skin only claims
    /// cells still null after the fill, and the floor search skips Outside cells.
    /// </summary>
    static WorldInfo[,,] Voxelize(int worldSize = 30, int skinThickness = 1, int floorThickness = 3, bool studUpModel = false)
    {
        // Axis-aligned bounding box of all vertices.
        Vector3 pmin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 pmax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        for (int i = 0; i < vertexList.Count; i++)
        {
            if (vertexList[i].x > pmax.x)
            {
                pmax.x = vertexList[i].x;
            }
            if (vertexList[i].y > pmax.y)
            {
                pmax.y = vertexList[i].y;
            }
            if (vertexList[i].z > pmax.z)
            {
                pmax.z = vertexList[i].z;
            }

            if (vertexList[i].x < pmin.x)
            {
                pmin.x = vertexList[i].x;
            }
            if (vertexList[i].y < pmin.y)
            {
                pmin.y = vertexList[i].y;
            }
            if (vertexList[i].z < pmin.z)
            {
                pmin.z = vertexList[i].z;
            }
        }

        // Adds a border around the model. The +1 y offset below means no sample ever rounds to
        // layer 0, so the flood fill's start cell (0,0,0) is always empty.
        worldSize += 2;

        // The wider of the x and z extents sets the scale, so the model fits worldSize - 3 cells
        // across; height follows from the same ratio. Example: worldSize 30 becomes 32. A model 58
        // units wide and 20 tall gives ratio 29 / 58 = 0.5 and worldSizeY = ceil(10) + 3 = 13.
        float length = Mathf.Max(pmax.x - pmin.x, pmax.z - pmin.z);

        float ratio = (worldSize - 3) / length;
        int worldSizeY = Mathf.CeilToInt((pmax.y - pmin.y) * ratio) + 3;

        // Scaled extents rounded up, used below only to center the model in x and z.
        Vector3 lbwhOri = (pmax - pmin) * ratio;
        Vector3Int lbwh = new Vector3Int(Mathf.CeilToInt(lbwhOri.x), Mathf.CeilToInt(lbwhOri.y), Mathf.CeilToInt(lbwhOri.z));

        WorldInfo[,,] result = new WorldInfo[worldSize, worldSizeY, worldSize];
        Vector3[] triangle = new Vector3[3];
        float[] hitPoint = new float[3];
        int[] state = new int[3];
        // Centers the model in x and z with integer division and lifts it one cell off the bottom.
        // Example: a scaled width of 29 in a 32 grid gives an x offset of (32 - 29) / 2 = 1.
        Vector3 correspondPosition = new Vector3((worldSize - lbwh.x) / 2, 1, (worldSize - lbwh.z) / 2);
        for (int i = 0; i < triangleList.Count; i += 3)
        {
            triangle[0] = (vertexList[triangleList[i]] - pmin) * ratio + correspondPosition;
            triangle[1] = (vertexList[triangleList[i + 1]] - pmin) * ratio + correspondPosition;
            triangle[2] = (vertexList[triangleList[i + 2]] - pmin) * ratio + correspondPosition;

            // Computed once per triangle and passed to every sample. combine sums these, so a
            // triangle that samples a cell many times weighs more in that cell's direction.
            Vector3 normalVector = Studio.Common.Math.GetNormal(triangle[0], triangle[2], triangle[1]);

            // The triangle is swept from corner 0. vertex1 becomes the longer of the two edges
            // from it, and each step along vertex1 is joined to the matching point on vertex2,
            // giving segments parallel to the third edge.
            Vector3 vertex1 = triangle[1] - triangle[0];
            Vector3 vertex2 = triangle[2] - triangle[0];
            if (vertex1.magnitude < vertex2.magnitude)
            {
                var vertex = vertex2;
                vertex2 = vertex1;
                vertex1 = vertex;
            }

            // Step counts are twice the rounded-up length in cells and at least 2, so samples are
            // at most half a cell apart along each direction of the sweep. Example: a long edge of
            // 3.2 cells gives runCountV = 8 and nine positions 0, 1/8, ..., 1.
            int runCountV = Mathf.CeilToInt(vertex1.magnitude);
            if (runCountV == 0)
            {
                runCountV = 1;
            }

            runCountV *= 2;

            for (int ratioV = 0; ratioV <= runCountV; ratioV++)
            {
                float ratioVF = 1f * ratioV / runCountV;

                Vector3 side2 = (vertex2 - vertex1) * ratioVF;

                int runCountU = Mathf.CeilToInt(side2.magnitude);
                if (runCountU == 0)
                {
                    runCountU = 1;
                }

                runCountU *= 2;

                for (int ratioU = 0; ratioU <= runCountU; ratioU++)
                {
                    float ratioUF = 1f * ratioU / runCountU;
                    // At ratioUF = 0 the point lies on edge vertex1 and at 1 on edge vertex2, both
                    // at fraction ratioVF from corner 0.
                    Vector3 pointInTriangle = triangle[0] + vertex1 * ratioVF + side2 * ratioUF;

                    // The cell is the nearest integer point, so hitPoint is the sample's offset
                    // from the cell center, within -0.5 to 0.5 per axis.
                    int x = Mathf.RoundToInt(pointInTriangle.x);
                    int y = Mathf.RoundToInt(pointInTriangle.y);
                    int z = Mathf.RoundToInt(pointInTriangle.z);

                    hitPoint[0] = pointInTriangle.x - x;
                    hitPoint[1] = pointInTriangle.y - y;
                    hitPoint[2] = pointInTriangle.z - z;

                    // Each offset falls into bucket 0, 1 or 2 (low, middle, high), and the buckets
                    // become Depth entries. Example: an x offset of 0.3 gives state[0] = 2.
                    for (int j = 0; j < 3; j++)
                    {
                        if (hitPoint[j] < -0.164f) // -5/30
                        {
                            state[j] = 0;
                        }
                        else if (hitPoint[j] < 0.167f) // 5/30 
                        {
                            state[j] = 1;
                        }
                        else
                        {
                            state[j] = 2;
                        }
                    }

                    Color textureColor = Color.white;
                    // The UV count is checked first, so STL input with no UVs never reads
                    // textureMapList. textureMapList[i] to [i + 2] are the UV indices of this
                    // triangle's corners.
                    if (textureUVList != null && textureUVList.Count > 0 && textureMapList[i] >= 0 
                        && textureMapList[i + 1] >= 0 && textureMapList[i + 2] >= 0)
                    {
                        // Barycentric weights of the sample in the scaled triangle (u for corner
                        // 0, v for 1, w for 2) interpolate the corner UVs. Example: a sample at
                        // the midpoint of corners 0 and 1 gets v = 0.5 and w = 0, so u = 0.5.
                        Vector3 e0 = triangle[1] - triangle[0];
                        Vector3 e1 = triangle[2] - triangle[0];
                        Vector3 ep = pointInTriangle - triangle[0];
                        float d00 = Vector3.Dot(e0, e0);
                        float d01 = Vector3.Dot(e0, e1);
                        float d11 = Vector3.Dot(e1, e1);
                        float d20 = Vector3.Dot(ep, e0);
                        float d21 = Vector3.Dot(ep, e1);
                        float S = d00 * d11 - d01 * d01;
                        float v = (d11 * d20 - d01 * d21) / S;
                        float w = (d00 * d21 - d01 * d20) / S;
                        float u = 1 - v - w;
                        var textureVector2 = u * textureUVList[textureMapList[i]] + v * textureUVList[textureMapList[i + 1]] + w * textureUVList[textureMapList[i + 2]];
                        Texture2D texture2D = null;
                        if(texture2DDic != null)
                        {
                            // A triangle's material is the one stored for its first corner.
                            texture2DDic.TryGetValue(triangleToMaterialNameList[i], out texture2D);
                        }
                        if (texture2D != null)
                        {
                            // u and v are scaled by the texture size and rounded, with v flipped
                            // as height - height * v. Example: v = 0.25 on a 256-pixel-high
                            // texture reads row 192.
                            textureColor = texture2D.GetPixel(Mathf.RoundToInt(texture2D.width * textureVector2.x), Mathf.RoundToInt(texture2D.height - texture2D.height * textureVector2.y));
                        }
                    }

                    // The first sample creates the cell. Later ones merge into it, summing
                    // normals, averaging colors and setting more depth buckets.
                    if (result[x, y, z] == null)
                    {
                        result[x, y, z] = new WorldInfo(WorldStateT.Surface, normalVector, state, textureColor);
                    }
                    else
                    {
                        result[x, y, z].combine(WorldStateT.Surface, normalVector, state, textureColor);
                    }
                }
            }
        }

        // Breadth-first flood fill from (0,0,0) over the six face neighbors. It marks as Outside
        // every empty cell reachable without crossing a Surface cell, so cells still null
        // afterwards are enclosed by the surface. A neighbor is marked when it is queued, so it is
        // never queued twice.
        if (skinThickness > 0)
        {
            Vector3Int start = Vector3Int.zero;
            Queue<Vector3Int> queue = new Queue<Vector3Int>();
            queue.Enqueue(start);
            result[start.x, start.y, start.z] = new WorldInfo(WorldStateT.Outside);
            while (queue.Count != 0)
            {
                start = queue.Dequeue();

                // Offset 0 is the cell itself, which is already set, so each of these loops only
                // adds the two neighbors along one axis.
                for (int ratioIndex = -1; ratioIndex <= 1; ratioIndex++)
                {
                    if (start.x + ratioIndex >= 0 && start.x + ratioIndex < worldSize)
                    {
                        var index = new Vector3Int(start.x + ratioIndex, start.y, start.z);
                        if (result[index.x, index.y, index.z] == null)
                        {
                            queue.Enqueue(index);
                            result[index.x, index.y, index.z] = new WorldInfo(WorldStateT.Outside);
                        }
                    }
                }

                for (int ratioIndex = -1; ratioIndex <= 1; ratioIndex++)
                {
                    if (start.y + ratioIndex >= 0 && start.y + ratioIndex < worldSizeY)
                    {
                        var index = new Vector3Int(start.x, start.y + ratioIndex, start.z);
                        if (result[index.x, index.y, index.z] == null)
                        {
                            queue.Enqueue(index);
                            result[index.x, index.y, index.z] = new WorldInfo(WorldStateT.Outside);
                        }
                    }
                }

                for (int ratioIndex = -1; ratioIndex <= 1; ratioIndex++)
                {
                    if (start.z + ratioIndex >= 0 && start.z + ratioIndex < worldSize)
                    {
                        var index = new Vector3Int(start.x, start.y, start.z + ratioIndex);
                        if (result[index.x, index.y, index.z] == null)
                        {
                            queue.Enqueue(index);
                            result[index.x, index.y, index.z] = new WorldInfo(WorldStateT.Outside);
                        }
                    }
                }
            }

            // Every enclosed cell within Euclidean distance skinThickness of some Surface cell
            // becomes ESurface; the rest stay null. Example: with skinThickness 1 only the six
            // face neighbors count, since a diagonal is about 1.41 away. With 2, offset (1,1,1) at
            // about 1.73 counts but (2,1,0) at about 2.24 does not.
            for (int posX = 0; posX < worldSize; posX++)
            {
                for (int posY = 0; posY < worldSizeY; posY++)
                {
                    for (int posZ = 0; posZ < worldSize; posZ++)
                    {
                        if (result[posX, posY, posZ] == null)
                        {
                            bool find = false;
                            for (int ratioX = -skinThickness; ratioX <= skinThickness; ratioX++)
                            {
                                if (posX + ratioX >= 0 && posX + ratioX < worldSize)
                                {
                                    for (int ratioY = -skinThickness; ratioY <= skinThickness; ratioY++)
                                    {
                                        if (posY + ratioY >= 0 && posY + ratioY < worldSizeY)
                                        {
                                            for (int ratioZ = -skinThickness; ratioZ <= skinThickness; ratioZ++)
                                            {
                                                if (posZ + ratioZ >= 0 && posZ + ratioZ < worldSize)
                                                {
                                                    if (Mathf.Sqrt(ratioX * ratioX + ratioY * ratioY + ratioZ * ratioZ) > skinThickness)
                                                    {
                                                        continue;
                                                    }
                                                    // Only Surface counts, not ESurface cells set
                                                    // earlier in this scan, so the skin does not grow
                                                    // from itself.
                                                    if (result[posX + ratioX, posY + ratioY, posZ + ratioZ] != null && result[posX + ratioX, posY + ratioY, posZ + ratioZ].state == WorldStateT.Surface)
                                                    {
                                                        find = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (find)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (find)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (find)
                            {
                                result[posX, posY, posZ] = new WorldInfo(WorldStateT.ESurface);
                                continue;
                            }
                        }
                    }
                }
            }
        }

        // Finds the lowest layer holding any Surface or ESurface cell. It then fills every
        // still-null cell with ESurface in floorThickness layers from there, clipped to the grid
        // height. After the flood fill these nulls are enclosed cells; when skinThickness is 0,
        // outside cells are null too, so those layers become a full slab.
        if (floorThickness > 0)
        {
            // -1 means no cell found yet; the nested breaks leave all three loops once the first
            // such layer is found.
            int fy = -1;
            for (int y = 0; y < result.GetLength(1); y++)
            {
                for (int x = 0; x < result.GetLength(0); x++)
                {
                    for (int z = 0; z < result.GetLength(2); z++)
                    {
                        if (result[x, y, z] != null && result[x, y, z].state != WorldStateT.Outside)
                        {
                            fy = y;
                            break;
                        }
                    }
                    if (fy >= 0)
                    {
                        break;
                    }
                }
                if (fy >= 0)
                {
                    break;
                }
            }
            // Example: first layer 1 with floorThickness 3 fills layers 1, 2 and 3.
            if (fy != -1)
            {
                for (int y = fy; y < fy + floorThickness && y < result.GetLength(1); y++)
                {
                    for (int x = 0; x < result.GetLength(0); x++)
                    {
                        for (int z = 0; z < result.GetLength(2); z++)
                        {
                            if (result[x, y, z] == null)
                            {
                                result[x, y, z] = new WorldInfo(WorldStateT.ESurface);
                            }
                        }
                    }
                }
            }
        }

        // Null entries are enclosed cells beyond the skin or, when skinThickness is 0, any empty
        // cell.
        return result;
    }

    /// <summary>
    /// Builds world matrices for a Surface cell: one per Depth bucket set on the axis of its normal
    /// direction, rotated to face that direction. A null record or any other state gives null, and
    /// a direction of None gives an empty list.
    /// </summary>
    public static List<Matrix4x4> GetTransformFor(WorldInfo worldInfo, int x, int y, int z)
    {
        List<Matrix4x4> trans = new List<Matrix4x4>();
        float offset = 0.0f;
        if (worldInfo == null || worldInfo.state != WorldStateT.Surface)
        {
            return null;
        }
        Quaternion rotation = Quaternion.identity;
        Vector3 originPos = new Vector3(x, y, z);
        int index = 0;
        Vector3 position;

        // Bucket i becomes index i - 1 and moves 0.4 cells per step along the normal's axis. A
        // further offset alternates between 0.3 and 0.1 with the parity of the cell's coordinate
        // on that axis; it is subtracted for plus directions and added for minus ones. Example:
        // XPlus at even x = 4 with bucket 2 gives 4 + 0.4 - 0.3 = 4.1.
        switch (worldInfo.NormalDirection)
        {
            case NormalDirectionT.XPlus:

                rotation = Quaternion.Euler(0f, 0f, -90f);

                if ((x & 1) == 0)
                {
                    offset = 0.3f;
                }
                else
                {
                    offset = 0.1f;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (worldInfo.Depth[0, i])
                    {
                        index = i - 1;
                        position = originPos + new Vector3(index * 2 / 5.0f - offset, 0, 0);
                        // Positions are multiplied by 20 with y negated, and the matrix scale is
                        // 1.
                        trans.Add(Matrix4x4.TRS(new Vector3(position.x * 20, -position.y * 20, position.z * 20), rotation, Vector3.one * 1));
                    }
                }

                break;
            case NormalDirectionT.XMinus:
                rotation = Quaternion.Euler(0f, 0f, 90f);
                if ((x & 1) == 0)
                {
                    offset = 0.1f;
                }
                else
                {
                    offset = 0.3f;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (worldInfo.Depth[0, i])
                    {
                        index = i - 1;
                        position = originPos + new Vector3(index * 2 / 5.0f + offset, 0, 0);
                        trans.Add(Matrix4x4.TRS(new Vector3(position.x * 20, -position.y * 20, position.z * 20), rotation, Vector3.one * 1));
                    }
                }
                break;
            case NormalDirectionT.ZPlus:
                rotation = Quaternion.Euler(90f, 0f, 0f);
                if ((z & 1) == 0)
                {
                    offset = 0.3f;
                }
                else
                {
                    offset = 0.1f;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (worldInfo.Depth[2, i])
                    {
                        index = i - 1;
                        position = originPos + new Vector3(0, 0, index * 2 / 5.0f - offset);
                        trans.Add(Matrix4x4.TRS(new Vector3(position.x * 20, -position.y * 20, position.z * 20), rotation, Vector3.one * 1));
                    }
                }
                break;
            case NormalDirectionT.ZMinus:
                rotation = Quaternion.Euler(-90f, 0f, 0f);
                if ((z & 1) == 0)
                {
                    offset = 0.1f;
                }
                else
                {
                    offset = 0.3f;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (worldInfo.Depth[2, i])
                    {
                        index = i - 1;
                        position = originPos + new Vector3(0, 0, index * 2 / 5.0f + offset);
                        trans.Add(Matrix4x4.TRS(new Vector3(position.x * 20, -position.y * 20, position.z * 20), rotation, Vector3.one * 1));
                    }
                }
                break;
            case NormalDirectionT.YPlus:
                rotation = Quaternion.Euler(0f, 0f, 180f);
                if ((y & 1) == 0)
                {
                    offset = 0.3f;
                }
                else
                {
                    offset = 0.1f;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (worldInfo.Depth[1, i])
                    {
                        index = i - 1;
                        position = originPos + new Vector3(0, index * 2 / 5.0f - offset, 0);
                        trans.Add(Matrix4x4.TRS(new Vector3(position.x * 20, -position.y * 20, position.z * 20), rotation, Vector3.one * 1));
                    }
                }
                break;
            // YMinus keeps the identity rotation set above.
            case NormalDirectionT.YMinus:
                if ((y & 1) == 0)
                {
                    offset = 0.1f;
                }
                else
                {
                    offset = 0.3f;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (worldInfo.Depth[1, i])
                    {
                        index = i - 1;
                        position = originPos + new Vector3(0, index * 2 / 5.0f + offset, 0);
                        trans.Add(Matrix4x4.TRS(new Vector3(position.x * 20, -position.y * 20, position.z * 20), rotation, Vector3.one * 1));
                    }
                }

                break;
        }
        return trans;
    }

    /// <summary>
    /// Opens the file and decodes it. Any exception, including a missing file, is logged and null
    /// is returned.
    /// </summary>
    public static Texture2D LoadTGA(string fileName)
    {
        Texture2D loadResult = null;
        try
        {
            using (var imageFile = File.OpenRead(fileName))
            {
                loadResult = LoadTGA(imageFile);
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Fail to LoadTGA: " + fileName);
            Debug.LogException(ex);
            return null;
        }
        return loadResult;
    }

    /// <summary>
    /// Reads a TGA header and then raw 24-bit or 32-bit pixels into a new texture.
    /// </summary>
    public static Texture2D LoadTGA(Stream TGAStream)
    {
        // Disposing the BinaryReader also closes the stream passed in.
        using (var r = new BinaryReader(TGAStream))
        {
            // Width and height sit at byte 12 as little-endian 16-bit values, followed by the bit
            // depth and one more header byte, which is skipped. Pixel data is then read straight
            // from byte 18.
            r.BaseStream.Seek(12, SeekOrigin.Begin);
            int width = r.ReadInt16();
            int height = r.ReadInt16();
            int bitDepth = r.ReadByte();
            r.BaseStream.Seek(1, SeekOrigin.Current);
            // The texture is created before the pixels are read. On another bit depth or a short
            // stream, the caught exception leaves the remaining colors at zero (transparent
            // black), and the texture is still returned.
            Texture2D tex = new Texture2D(width, height);
            Color32[] pulledColors = new Color32[width * height];
            try
            {
                if (bitDepth == 32)
                {
                    for (int i = 0; i < width * height; i++)
                    {
                        byte red = r.ReadByte();
                        byte green = r.ReadByte();
                        byte blue = r.ReadByte();
                        byte alpha = r.ReadByte();
                        // The first byte of each pixel goes to the blue channel and the third to
                        // red; 24-bit pixels get full alpha.
                        pulledColors[i] = new Color32(blue, green, red, alpha);
                    }
                }

                else if (bitDepth == 24)
                {
                    for (int i = 0; i < width * height; i++)
                    {
                        byte red = r.ReadByte();
                        byte green = r.ReadByte();
                        byte blue = r.ReadByte();
                        pulledColors[i] = new Color32(blue, green, red, 255);
                    }

                }

                else
                {
                    throw new Exception("TGA texture had non 32/24 bit depth.");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            // pulledColors always holds exactly width * height entries, as SetPixels32 needs, and
            // Apply uploads them.
            tex.SetPixels32(pulledColors);
            tex.Apply();
            return tex;
        }
    }
}
