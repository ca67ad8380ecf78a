/*
 * Unity component holding inspector references for the part tools; Start and OnDestroy forward to
 * the empty Startup and Shutdown, and NumInvalidColorParts always reads 0.
 */
using UnityEngine;
using PriviNex.UI;

namespace PriviNex.PartUtils
{
	public class PartUtilsBehaviour : MonoBehaviour
	{
		public int NumInvalidColorParts => 0;
		[SerializeField] private ColorValidatorUIBehaviour colorValidatorUI;
		[SerializeField] private GameObject modalRoot;

		[SerializeField] private PartValidator partValidator;
		[SerializeField] private PartValidatorUIBehaviour partValidatorUI;

		[SerializeField] private SplitMergeManager splitMergeManager;

		void Start()
		{
			Startup();
		}

		public void OnDestroy()
		{
			Shutdown();
		}

		private void Startup()
		{
		}

		private void Shutdown()
		{
		}
	}
}
