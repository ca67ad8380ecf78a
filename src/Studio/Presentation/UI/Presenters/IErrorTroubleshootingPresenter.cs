/*
 * Built from an exception wrapped in InitializationData. Callers await AwaitCompletion to resume
 * once the presenter finishes.
 */
using System;
using Cysharp.Threading.Tasks;
using Zenject;

namespace Studio.Presentation.UI.Presenters
{
	public interface IErrorTroubleshootingPresenter
	{
		public struct InitializationData
		{
			public Exception Exception { get; set; }
		}

		public UniTask AwaitCompletion();

		public class Factory : PlaceholderFactory<InitializationData, IErrorTroubleshootingPresenter> { }
	}
}
