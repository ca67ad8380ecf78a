/*
 * Stretches a link between two points: it is rotated so its up axis follows the direction, scaled
 * on y to half the length, and placed at the midpoint. For example, position (0,2,0), direction
 * (0,2,0) and length 2 give (0,1,0).
 */
using UnityEngine;

namespace Script.FlexibleElement
{
    public class LinkIndicator : MonoBehaviour
    {
        public void UpdatePosition(Vector3 position, float length, Vector3 direction)
        {
            transform.position = position - Quaternion.FromToRotation(Vector3.up, direction) * Vector3.up * length / 2;
            transform.localScale = new Vector3(transform.localScale.x, length/2, gameObject.transform.localScale.z);
            transform.rotation = Quaternion.FromToRotation(Vector3.up, direction);
        }
    }
}
