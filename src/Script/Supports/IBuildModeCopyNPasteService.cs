/*
 * Extends the copy/paste service with offset, clone and mirrored pastes and a center position.
 */
using UnityEngine;

namespace Script.Supports
{
	public interface IBuildModeCopyNPasteService : ICopyNPasteService
	{
		static IBuildModeCopyNPasteService Instance { get; protected set; }

		Vector3 CenterPos { get; }

		bool Paste(Vector3 posOffset);

		bool ClonePaste();

		void MirroredPaste();
	}
}
