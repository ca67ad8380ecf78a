/*
 * Spawns a trigger from a Resources prefab and forwards its enter and exit events to callbacks,
 * ignoring box colliders.
 */
using UnityEngine;

public class Part_BoxCollider : MonoBehaviour
{
	public static GameObject prefab;

	public delegate void ColliderDelegate(Collider other);

	public ColliderDelegate onTriggerEnter;
	public ColliderDelegate onTriggerExit;

	public static Part_BoxCollider Instantiate(Transform parent)
	{
		// The prefab is loaded lazily on first use and then cached.
		if (prefab == null)
		{
			prefab = Resources.Load("Part_BoxColliders") as GameObject;
		}

		return Instantiate(prefab, parent).GetComponent<Part_BoxCollider>();
	}

	private void OnTriggerEnter(Collider other)
	{
		// Filters out other box colliders, so only the remaining collider types reach the
		// callbacks.
		if (other is BoxCollider)
		{
			return;
		}

		onTriggerEnter?.Invoke(other);
	}

	private void OnTriggerExit(Collider other)
	{
		if (other is BoxCollider)
		{
			return;
		}

		onTriggerExit?.Invoke(other);
	}
}
