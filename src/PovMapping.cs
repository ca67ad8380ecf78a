/*
 * Plain data holders. PovName pairs a name with string attributes, PovMapping groups names, POV
 * code lines, file names and an ior string, and PovElement adds a matrix. The constructors create
 * the lists, so they start empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class PovName
{
	public Dictionary<string, string> attributes;

	public string name;

	public PovName()
	{
		attributes = new Dictionary<string, string>();
	}
}

public class PovMapping
{
	public string ior;

	public List<PovName> names;

	public List<string> povCodes;

	public List<string> povFilenames;

	public PovMapping()
	{
		names = new List<PovName>();
		povCodes = new List<string>();
		povFilenames = new List<string>();
	}
}

public class PovElement : PovMapping
{
	public Matrix4x4 matrix;
}
