using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws lines representing the size of all piece mesh bounding boxes
/// </summary>
public class BoundBoxes_drawLines : MonoBehaviour
{
    [SerializeField, Tooltip("Name of the parent GameObject that will hold all bounding box renderers.")]
    private string _parentName = "Bounds Parent";

    [SerializeField, Layer]
    private int _boundsObjectLayer;

    private const int k_StartingMeshCapacity = 10;

    [SerializeField]
    private Material _lineMaterial;

    // For each material used - there's a unique MeshBuilder and a unique GameObject with a renderer
    // A dictionary that maps the color to the mesh builder index (in the list) assigned to that color 
    private Dictionary<Color, int> _colorIndexMap =
        new Dictionary<Color, int>(new BoundsColorEqualityComparer());

    // List of all MeshBuilders used
    private List<LineMeshBuilder> _meshBuilderList = new List<LineMeshBuilder>(k_StartingMeshCapacity);

    private GameObject _boundsParent;

    /// <summary>
    /// The parent exists only from Start on. Adding lines before Start throws, because new
    /// renderers are parented to it.
    /// </summary>
    void Start()
    {
        _boundsParent = new GameObject(_parentName);
        _boundsParent.layer = _boundsObjectLayer;
    }

    /// <summary>
    /// OnEnable runs before Start on the first enable, when the parent is still null.
    /// </summary>
    void OnEnable()
    {
        if (_boundsParent != null)
        {
            _boundsParent.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (_boundsParent != null)
        {
            _boundsParent.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // The parent is a separate root object rather than a child, so it is not destroyed with
        // this one and must be removed here.
        Destroy(_boundsParent);
    }

    /// <summary>
    /// UpdateMesh uploads and then clears each builder, so callers must add their lines again every
    /// frame. Builders for a colour are never removed.
    /// </summary>
    void LateUpdate()
    {
        int count = _meshBuilderList.Count;
        for (int i = 0; i < count; i++)
        {
            _meshBuilderList[i].UpdateMesh();
        }
    }

    private LineMeshBuilder GetMeshBuilderForColor(Color color)
    {
        LineMeshBuilder lineMeshBuilder;
        int colorOrder;
        if (_colorIndexMap.TryGetValue(color, out colorOrder))
        {
            lineMeshBuilder = _meshBuilderList[colorOrder];
        }
        else
        {
            // This color was not found, create a mesh builder for it
            var meshObj = new GameObject($"Bounds Renderer[{color}]");
            meshObj.transform.SetParent(_boundsParent.transform);
            meshObj.layer = _boundsObjectLayer;
            MeshRenderer meshRenderer = meshObj.AddComponent<MeshRenderer>();

            // Each colour gets its own material copy, tinted once at creation.
            Material material = new Material(_lineMaterial) {color = color};
            meshRenderer.material = material;

            MeshFilter meshFilter = meshObj.AddComponent<MeshFilter>();

            lineMeshBuilder = new LineMeshBuilder();
            meshFilter.mesh = lineMeshBuilder.Mesh;

            // Add the new mesh builder to the list and remember its order
            _meshBuilderList.Add(lineMeshBuilder);
            colorOrder = _meshBuilderList.Count - 1;
            _colorIndexMap.Add(color, colorOrder);
        }

        return lineMeshBuilder;
    }

    /// <summary>
    /// Adds a line
    /// </summary>
    /// <param name="from">Line start point</param>
    /// <param name="to">Line end point</param>
    /// <param name="color">Color</param>
    public void AddLine(Vector3 from, Vector3 to, Color color)
    {
        LineMeshBuilder lineMeshBuilder = GetMeshBuilderForColor(color);
        lineMeshBuilder.AddLine(from, to);
    }

    /// <summary>
    /// Adds multiple lines (2 corners per line)
    /// </summary>
    /// <param name="lines">Each line is represented ba a line segment having 2 corners</param>
    /// <param name="color">Color</param>
    public void AddLines(Vector3[,] lines, Color color)
    {
        LineMeshBuilder lineMeshBuilder = GetMeshBuilderForColor(color);
        lineMeshBuilder.AddLines(lines);
    }

    /// <summary>
    /// Adds a box out of a 8 cornered vertices
    /// The order of points must be by convention to go bottom corners first, followed by top corners - in the same orientation
    /// </summary>
    /// <param name="vertices">Array of 8 vertices</param>
    /// <param name="color">Color</param>
    public void AddBoxLinesFromVertices(Vector3[] vertices, Color color)
    {
        LineMeshBuilder lineMeshBuilder = GetMeshBuilderForColor(color);
        lineMeshBuilder.AddBoxLinesFromVertices(vertices);
    }

    /// <summary>
    /// Channels are cut to 8 bits and alpha is ignored, so colours differing only in alpha or by
    /// less than a step share a builder. Example: (1, 0.5, 0) gives 255&lt;&lt;24 + 127&lt;&lt;16.
    /// Channels outside 0..1 spill into the neighbouring byte.
    /// </summary>
    protected class BoundsColorEqualityComparer : IEqualityComparer<Color>
    {
        public bool Equals(Color c1, Color c2)
        {
            return GetHashCode(c1) == GetHashCode(c2);
        }

        public int GetHashCode(Color c)
        {
            // encode into an int
            return ((int) (c.r * 255) << 24) +
                   ((int) (c.g * 255) << 16) +
                   ((int) (c.b * 255) << 8);
        }
    }
}
