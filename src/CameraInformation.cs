/*
 * Copies a Unity camera's transform and projection settings into plain fields and round-trips them
 * through JSON. The Camera constructor fills the fields, ToJsonData writes them into a JObject,
 * and the string constructor parses that JSON back. Position and rotation go through
 * Vector3Utility as strings, with rotation kept as Euler angles.
 */
using UnityEngine;
using Studio.Application.Utility;
using Newtonsoft.Json.Linq;

public class CameraInformation
{
	public Vector3 position;
	public Quaternion rotation;
	public float fieldOfView;
	public bool orthographic;
	public float orthographicSize;

    public float nearClipPlane;
    public float farClipPlane;

	public CameraInformation()
	{
	}
	
	public CameraInformation(Camera camera)
	{
		position = camera.transform.position;
		rotation = camera.transform.rotation;
		
		fieldOfView = camera.fieldOfView;
		
		orthographic = camera.orthographic;
		orthographicSize = camera.orthographicSize;
        
        nearClipPlane = camera.nearClipPlane;
        farClipPlane = camera.farClipPlane;
	}
	
	/// <summary>
	/// Needs every key that ToJsonData writes: a missing key gives a null token, so its ToString
	/// call throws, and float.Parse or bool.Parse throw on malformed values.
	/// </summary>
	public CameraInformation(string contents)
	{
		JToken data = JToken.Parse(contents);

		position = Vector3Utility.parstString(data["position"].ToString());
		// Rotation is stored as Euler angles, so Quaternion.Euler rebuilds the same orientation,
		// though the angles read back may differ from those first captured.
		rotation = Quaternion.Euler(Vector3Utility.parstString(data["rotation"].ToString()));
		
		fieldOfView		 = float.Parse(data["fieldOfView"].ToString());
		orthographic	 = bool.Parse(data["orthographic"].ToString());
		orthographicSize = float.Parse(data["orthographicSize"].ToString());
        
        nearClipPlane = float.Parse(data["nearClipPlane"].ToString());
        farClipPlane = float.Parse(data["farClipPlane"].ToString());
	}

	public JToken ToJsonData ()
	{
		return new JObject () {
			{"position", Vector3Utility.getString(position)},
			{"rotation", Vector3Utility.getString(rotation.eulerAngles)},
			{"fieldOfView", fieldOfView},
			{"orthographic", orthographic},
			{"orthographicSize", orthographicSize},
			{"nearClipPlane", nearClipPlane},
			{"farClipPlane", farClipPlane}
		};
	}

	/// <summary>
	/// Returns the same JSON text that the string constructor accepts.
	/// </summary>
	public override string ToString(){
		return ToJsonData().ToString();
	}
}
