/*
 * One selectable import route for a set, made of a display name, an async applicability check and
 * the import itself.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;

namespace Studio.Presentation.Services
{
	public interface ILEGOSetImportMethod
	{
		string DisplayName { get; }

		UniTask<bool> CanImportSetAsync(LEGOSetInfo setInfo);

		/// <summary>
		/// Returns the imported part list. Replacements are keyed by string, and the progress
		/// reporter is optional.
		/// </summary>
		UniTask<List<LEGOSetPartInfo>> ImportSetAsync(
			LEGOSetInfo info,
			IReadOnlyList<LEGOSetPartInfo> parts,
			Dictionary<string, LEGOSetPartInfo> replacementDict,
			CancellationToken cancellationToken,
			System.IProgress<BasicProgressData> progressUpdate = null);
	}
}
