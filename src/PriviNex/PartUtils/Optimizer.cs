/*
 * Empty ScriptableObject asset type, created from the editor's Create menu.
 */
using UnityEngine;

namespace PriviNex.PartUtils
{ 
	[CreateAssetMenu(fileName = "optimizer", menuName = "PriviNex/PartUtils/Optimizer")]
	public class Optimizer : ScriptableObject
	{
		public void Reset()
		{
		}
		
	}
}
