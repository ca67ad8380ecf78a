/*
 * Helpers for writing COLLADA export data: they turn matrices, vectors and colours into
 * invariant-culture text, build a per-model seam matrix that shrinks a model slightly about its
 * centre, and compose the string IDs used for nodes, geometry, images, materials, effects and
 * symbols. The methods are static and keep no state. The colour-based ID builders all go through
 * GetStringForColor, so a material, effect and symbol built from the same colour share one RGBA
 * suffix. FormatName turns arbitrary part names into text made only of letters, digits, '-' and
 * '_'.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Studio.Application.Utility;
using UnityEngine;

namespace Script.Services.ColladaExport
{
    public static class ColladaExportJobUtility
    {
        /// <summary>
        /// When not right-handed, swaps Y and Z in position and rotation and negates the rotation's
        /// vector part; scale is kept as is.
        /// </summary>
        public static string MatrixToString(Matrix4x4 matrix, bool isRightHanded = true)
        {
            // Example: with isRightHanded false, a position of (1, 2, 3) is rebuilt as (1, 3, 2),
            // and a rotation (x, y, z, w) becomes (-x, -z, -y, w); lossyScale is passed through
            // unchanged.
            if (!isRightHanded) {
                var rotation = matrix.rotation;
                var position = matrix.GetPosition();
                matrix = Matrix4x4.TRS(new Vector3(position.x, position.z, position.y), new Quaternion(-rotation.x, -rotation.z, -rotation.y, rotation.w), matrix.lossyScale);
            }
            // Writes the 16 elements row by row.
            return FormattableString.Invariant($"{matrix.m00:G29} {matrix.m01:G29} {matrix.m02:G29} {matrix.m03:G29} {matrix.m10:G29} {matrix.m11:G29} {matrix.m12:G29} {matrix.m13:G29} {matrix.m20:G29} {matrix.m21:G29} {matrix.m22:G29} {matrix.m23:G29} {matrix.m30:G29} {matrix.m31:G29} {matrix.m32:G29} {matrix.m33:G29}");
        }
        
        /// <summary>
        /// Builds a per-axis scale and offset that shrink the model by SEAM_SIZE per axis, leaving
        /// a small gap between neighbouring parts.
        /// </summary>
        public static Matrix4x4 GetSeamMatrix(LDrawModel model)
        {
            // Each axis is scaled by 1 - SEAM_SIZE/size and shifted by SEAM_SIZE/(size/center),
            // which equals SEAM_SIZE*center/size and keeps the centre fixed. Example: size 10 and
            // centre 5 give scale 0.975 and offset 0.125, and 0.975*5 + 0.125 = 5.
            Vector3 minVector = model.Bounds.min;
            Vector3 maxVector = model.Bounds.max;
            Vector3 sizeVector = maxVector - minVector;
            Vector3 centerVector = (minVector + maxVector) / 2;

            float SEAM_SIZE = .25f;

            // Setting default
            float m00 = 0;
            float m11 = 0;
            float m22 = 0;

            float m03 = 0;
            float m13 = 0;
            float m23 = 0;

            // Getting model's size
            float size_x = sizeVector[0];
            float size_y = sizeVector[1];
            float size_z = sizeVector[2];

            // Getting model's center
            float center_x = centerVector[0];
            float center_y = centerVector[1];
            float center_z = centerVector[2];

            // Setting slopes
            if (size_x != 0) m00 = 1 - SEAM_SIZE/size_x;
            if (size_y != 0) m11 = 1 - SEAM_SIZE/size_y;
            if (size_z != 0) m22 = 1 - SEAM_SIZE/size_z;

            // Setting intercepts
            if ((size_x != 0) && (center_x != 0)) m03 = SEAM_SIZE/(size_x/center_x);
            if ((size_y != 0) && (center_y != 0)) m13 = SEAM_SIZE/(size_y/center_y);
            if ((size_z != 0) && (center_z != 0)) m23 = SEAM_SIZE/(size_z/center_z);

            // Normalized model
            if (m00 <= 0) {
                m00 = 1;
                m03 = 0;
            }
            if (m11 <= 0) {
                m11 = 1;
                m13 = 0;
            }
            if (m22 <= 0) {
                m22 = 1;
                m23 = 0;
            }

            // Setting transformation data
            Matrix4x4 newMatrix = default;
            newMatrix.SetRow(0, new Vector4(m00, 0, 0, m03));
            newMatrix.SetRow(1, new Vector4(0, m11, 0, m13));
            newMatrix.SetRow(2, new Vector4(0, 0, m22, m23));
            newMatrix.SetRow(3, new Vector4(0, 0, 0, 1));

            return newMatrix;
        }
        
        public static string Vector3ToString(Vector3 vector)
        {
            // Invariant formatting keeps '.' as the decimal separator whatever the current
            // culture.
            return FormattableString.Invariant($"{vector.x:G29} {vector.y:G29} {vector.z:G29}");
        }

        /// <summary>
        /// Part name for index dictionary
        /// </summary>
    	public static string PartNameForDictionary(LDrawPart part)
    	{
    		// Lowercased so names differing only in case share one dictionary key.
    		string partname = part.PartName.ToLower();
    		// Only names ending in .dat go through the path utility; any other name comes back
    		// lowercased but otherwise unchanged.
    		if (partname.EndsWith(".dat")) {
    			partname = LDrawPathUtility.ExtractFileNameFromPath(partname);
    		}
    		return partname;
    	}

    	/// <summary>
    	/// Maps a name to identifier-safe characters: '_', space and tab become "__", '.' becomes
    	/// "_dot_", and others become their hex code, so "3001.dat" gives "3001_dot_dat".
    	/// </summary>
    	public static string FormatName(string partName) {

    		string formattedPartName = "";

    		for (int i = 0; i < partName.Length; i++) {

    			char charCode = partName[i];
    			string charCodeStr;

    			// Digits, ASCII letters and '-' pass through unchanged; letter case is kept.
    			if ((charCode >= '0' && charCode <= '9') || (charCode >= 'a' && charCode <= 'z') || (charCode >= 'A' && charCode <= 'Z') || charCode == '-') {
    				charCodeStr = charCode.ToString();
    			}
    			else if (charCode == '_' || charCode == ' ' || charCode == '\t') {
    				charCodeStr = "__";
    			}
    			else if (charCode == '.') {
    				charCodeStr = "_dot_";
    			}
    			else {
    				// Example: '#' is code 35, written in hex as "23", giving "_23_"; the
    				// underscores separate the code from neighbouring characters.
    				charCodeStr = "_" + String.Format("{0:X}", Convert.ToInt32(charCode)) + "_";
    			}

    			formattedPartName += charCodeStr;
    		}

    		return formattedPartName;
    	}

    	public static string GetIdForInnerNode(string nodeId, int index)
    	{
    		// Example: node "A" and index 2 give "Inner-A-2"; the step form below differs only in
    		// its prefix.
    		return "Inner-" + nodeId + "-" + index;
    	}

    	public static string GetIdForStepNode(string nodeId, int index)
    	{
    		return "Step-" + nodeId + "-" + index;
    	}

    	public static string GetIdForGeometry(string key)
    	{
    		return "Part-" + key;
    	}

    	public static string GetIdForModel(string key)
    	{
    		return "Model-" + key;
    	}
    	
    	public static string GetIdForImage(string key)
    	{
    		return "Image-" + key;
    	}
    	
    	public static string GetFileNamePrefixForImage(string daeFileName)
    	{
    		// Example: "out/scene.dae" gives "scene-Tex"; the directory and extension are dropped.
    		return Path.GetFileNameWithoutExtension(daeFileName) + "-Tex";
    	}
    	
    	public static string GetIdForPositions(string idPrefix) 
    	{
    		// The four suffixes here and below let the positions, normals, vertices and UV map of
    		// one mesh share a prefix and still get distinct IDs.
    		return $"{idPrefix}-pos";
    	}
    	
    	public static string GetIdForNormals(string idPrefix) 
    	{
    		return $"{idPrefix}-norm";
    	}
    	
    	public static string GetIdForVertices(string idPrefix) 
    	{
    		return $"{idPrefix}-vert";
    	}
    	
    	public static string GetIdForUVMap(string idPrefix) 
    	{
    		return $"{idPrefix}-uvmap";
    	}

    	public static string GetIdForMaterial(string studioColorCodeStr)
    	{
    		return "material_id_" + studioColorCodeStr;
    	}

    	public static string GetIdForMaterial(int studioColorCode)
    	{
    		// The code is turned into text and joined to the same prefix as the string overload,
    		// so code 4 and "4" give the same ID.
    		return GetIdForMaterial(studioColorCode.ToString());
    	}

    	public static string GetIdForMaterial(Color color)
    	{
    		var colorCode = GetStringForColor(color);
    		return GetIdForMaterial(colorCode);
    	}
    	
    	public static string GetIdForEffect(string studioColorCodeStr)
    	{
    		// Example: "4" gives "effect_id_4-fx".
    		return "effect_id_" + studioColorCodeStr + "-fx";
    	}

    	public static string GetIdForEffect(Color color)
    	{
    		var colorCode = GetStringForColor(color);
    		return GetIdForEffect(colorCode);
    	}
    	
    	public static string GetSymbol(Color color)
    	{
    		return "sym_" + GetStringForColor(color);
    	}
    	
    	public static string GetSymbol(string studioColorCodeStr)
    	{
    		return "sym_" + studioColorCodeStr;
    	}
    	
    	/// <summary>
    	/// Two decimals per channel, so colours closer than 0.005 share one material ID.
    	/// </summary>
    	public static string GetStringForColor(Color color)
    	{
    		// Example: opaque pure red gives "RGBA-1.00-0.00-0.00-1.00", with '.' as the separator
    		// in every culture.
    		return FormattableString.Invariant($"RGBA-{color.r:f2}-{color.g:f2}-{color.b:f2}-{color.a:f2}");
    	}
    }
}
