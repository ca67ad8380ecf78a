/*
 * Turns XML nodes into plain data objects by reading attributes directly. Assembly takes two
 * lower-cased identifiers and a translation, then builds one AssemblyPart per "Part" child.
 * AssemblyPart reads an identifier, an optional color and twelve optional numbers. Part reads its
 * ids, materials and optional decoration, then builds a Bone from its first child node. A required
 * attribute that is missing makes GetNamedItem return null, so the following InnerText access
 * throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fields keep their defaults until insert is called; the constructor only creates the empty part
/// list.
/// </summary>
public class Assembly
{
	public string ldraw;
	public string lego;
	public Vector3 trans;
	public List<AssemblyPart> listParts;

	public Assembly()
	{
		listParts = new List<AssemblyPart>();
	}

	/// <summary>
	/// Each call overwrites ldraw, lego and trans but appends to listParts, so calling it twice on
	/// one instance keeps the parts of both nodes.
	/// </summary>
	public void insert(XmlNode node)
	{
		ldraw = node.Attributes.GetNamedItem("ldraw").InnerText.ToLower();
		lego = node.Attributes.GetNamedItem("lego").InnerText.ToLower();
		string x = node.Attributes.GetNamedItem("tx").InnerText.ToLower();
		string y = node.Attributes.GetNamedItem("ty").InnerText.ToLower();
		string z = node.Attributes.GetNamedItem("tz").InnerText.ToLower();
		
		// float.Parse is given no culture here, so the decimal separator follows the current
		// thread culture, unlike Bone, which passes InvariantCulture.
		trans = new Vector3(float.Parse(x), float.Parse(y), float.Parse(z));

		XmlNodeList list = node.SelectNodes("Part");
		for(int i = 0; i < list.Count; i++)
		{
			XmlNode n = list[i];
			if(n.NodeType == XmlNodeType.Element)
			{
				AssemblyPart part = new AssemblyPart(n);
				listParts.Add(part);
			}
		}

	}

}

public class AssemblyPart
{
	public string ldraw;
	public int color;
	/// <summary>
	/// Twelve values taken from attributes m0 through m11; any that are absent stay 0.
	/// </summary>
	public double[] m;

	public AssemblyPart(XmlNode node)
	{
		ldraw = node.Attributes.GetNamedItem("ldraw").InnerText.ToLower();
		
		// Stays 0 when the color attribute is absent; a present value must be an integer or
		// Int32.Parse throws.
		color  = 0;
		if(node.Attributes.GetNamedItem("color") != null)
		{
			string d = node.Attributes.GetNamedItem("color").InnerText;
			color = Int32.Parse(d);
		}
			
		m = new double[12];
		for(int i = 0; i < 12; i++)
		{
			string name = "m"+ i.ToString();
			if(node.Attributes.GetNamedItem(name) == null)
				m[i] = 0;
			else
			{
				string d = node.Attributes.GetNamedItem(name).InnerText;
				m[i] = double.Parse(d);
			}
		}	
	}
}
public class Bone
{
	public int refID;
	public Matrix4x4 transformation;

	public Bone (XmlNode node)
	{
		refID = Int32.Parse( node.Attributes.GetNamedItem("refID").InnerText );
		// Needs at least twelve comma-separated values. The first nine fill the upper 3x3 block
		// row by row, and the last three fill the translation column m03, m13, m23.
		string[] parameters = node.Attributes.GetNamedItem("transformation").InnerText.Split(',');
		transformation = new Matrix4x4();
		transformation.m00 = float.Parse (parameters [0], CultureInfo.InvariantCulture);
		transformation.m01 = float.Parse (parameters [1], CultureInfo.InvariantCulture);
		transformation.m02 = float.Parse (parameters [2], CultureInfo.InvariantCulture);
		transformation.m10 = float.Parse (parameters [3], CultureInfo.InvariantCulture);
		transformation.m11 = float.Parse (parameters [4], CultureInfo.InvariantCulture);
		transformation.m12 = float.Parse (parameters [5], CultureInfo.InvariantCulture);
		transformation.m20 = float.Parse (parameters [6], CultureInfo.InvariantCulture);
		transformation.m21 = float.Parse (parameters [7], CultureInfo.InvariantCulture);
		transformation.m22 = float.Parse (parameters [8], CultureInfo.InvariantCulture);
		transformation.m03 = float.Parse (parameters [9], CultureInfo.InvariantCulture);
		transformation.m13 = float.Parse (parameters [10], CultureInfo.InvariantCulture);
		transformation.m23 = float.Parse (parameters [11], CultureInfo.InvariantCulture);
		// new Matrix4x4() is all zeros, so m33 must be set to 1 to make an affine matrix. For
		// example "1,0,0,0,1,0,0,0,1,5,6,7" gives the identity matrix with translation (5,6,7).
		transformation.m33 = 1f;

	}
}

public class Part
{
	public int refID;
	public string designID;
	public int[] materials;
	public string decoration;

	public Bone bone;

	/// <summary>
	/// The bone is always built from ChildNodes[0], so the node must have a first child carrying
	/// refID and transformation attributes.
	/// </summary>
	public Part (XmlNode node)
	{
		refID = Int32.Parse(node.Attributes.GetNamedItem("refID").InnerText);
		designID = node.Attributes.GetNamedItem("designID").InnerText;
		// Only the text before the first ';' is kept, e.g. "3001;1" becomes "3001".
		if( designID.Contains(";") )
		{
			designID = designID.Split(';')[0];
		}
		string[] pMaterials = node.Attributes.GetNamedItem("materials").InnerText.Split(',');
		materials = new int[pMaterials.Length];
		for(int i = 0; i < materials.Length; i++)
		{
			// Each entry may carry a ':' suffix, and only the part before it is parsed, e.g.
			// "21:0,26" gives [21, 26].
			materials [i] = Int32.Parse(pMaterials[i].Split(':')[0]);
		}

		// decoration stays null when the attribute is absent; otherwise it holds the attribute
		// text with every space removed.
		if (node.Attributes.GetNamedItem("decoration") != null) {
			string decorationText = node.Attributes.GetNamedItem ("decoration").InnerText;
			decoration = decorationText;
			while( decoration.Contains(" ") )
			{
				decoration = decoration.Replace(" ", "");
			}
		}

		// Init Bone
		bone = new Bone(node.ChildNodes[0]);

	}

}
