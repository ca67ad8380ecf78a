/*
 * Recent file item presenter built from its view, a file path carried in InitializationData, and a
 * file opener. It refreshes the file info asynchronously with cancellation.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.View.SubComponents.HomeScreen.Items;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IRecentFileItemPresenter : IDisposable
	{
		UniTask UpdateFileInfoAsync(CancellationToken cancellationToken);

		public struct InitializationData : IEquatable<InitializationData>
		{
			public string FilePath { get; set; }

			public bool Equals(InitializationData other) => FilePath == other.FilePath;

			public override bool Equals(object obj)
			{
				return obj is InitializationData data && Equals(data);
			}

			/// <summary>
			/// A null path hashes to 0. Equality uses string ==, which is ordinal and
			/// case-sensitive.
			/// </summary>
			public override int GetHashCode() => FilePath?.GetHashCode() ?? 0;
		}

		public class Factory : PlaceholderFactory<IRecentFileItemViewComponent, InitializationData, IHomeScreenFileOpener, IRecentFileItemPresenter> { }
	}
}
