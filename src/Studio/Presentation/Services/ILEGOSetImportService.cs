/*
 * Lists the import methods offered for a set, then runs one chosen method interactively and
 * reports a bool result. Part-out options and an async confirm callback are optional.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.LEGOSetImport;
using Studio.DataModel.BackendData;

namespace Studio.Presentation.Services
{
	public interface ILEGOSetImportService
	{
		UniTask<List<ILEGOSetImportMethod>> GetImportMethodsAsync(LEGOSetInfo setInfo);

		UniTask<bool> ImportInteractivelyAsync(
			LEGOSetInfo setInfo,
			ILEGOSetImportMethod importMethod,
			LEGOSetPartOutOptions? setPartOutOptions = null,
			System.Func<UniTask> confirmCallback = null);
	}
}
