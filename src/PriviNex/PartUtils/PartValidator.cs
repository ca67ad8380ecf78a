/*
 * Empty ScriptableObject type creatable from the asset menu.
 */
using UnityEngine;

namespace PriviNex.PartUtils
{
	[CreateAssetMenu(fileName = "PartValidator", menuName = "PriviNex/PartUtils/PartValidator")]
	public class PartValidator : ScriptableObject
	{
	}
}
