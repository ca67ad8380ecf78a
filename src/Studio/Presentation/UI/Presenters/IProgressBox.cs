using System;
using Studio.DataModel.Info;
using Studio.View.Data;
using Zenject;

namespace Studio.Presentation.UI.Presenters
{
	/// <summary>
	/// Presenter interface for the progress box
	/// </summary>
	public interface IProgressBox : IDisposable
	{
		ProgressBoxState State { get; }
		/// <summary>
		/// Counts are long, so very large totals do not overflow int.
		/// </summary>
		long TotalCount { get; }
		long CurrentCount { get; }
		string Text { get; }

		/// <summary>
		/// Raised when the box is aborted, which the cancel button offers only when AllowAbort is
		/// true.
		/// </summary>
		event Action Aborted;

		void SetProgressInfo(BasicProgressData progressData);

		void SetInitiatorKey(string initiatorKey);

		/// <summary>
		/// Returns a bool; an optional initiatorKey lets the caller pass its own key, which can be
		/// tested against the owner set at creation or by SetInitiatorKey.
		/// </summary>
		bool Complete(string initiatorKey = null);

		/// <summary>
		/// Data for initializing the progress box display
		/// </summary>
		public struct InitializationData
		{
			/// <summary>
			/// When true, the progress box shows a cancel button
			/// </summary>
			public bool AllowAbort { get; }

			/// <summary>
			/// When true, the progress box becomes visible as soon as initialized.
			/// </summary>
			public bool ShowImmediate { get; }

			/// <summary>
			/// The window layer to show on.
			/// </summary>
			public int Depth { get; }

			/// <summary>
			/// Specifies the owner of the progress box instance.
			/// Allows testing for matching initiator.
			/// </summary>
			public string InitiatorKey { get; }

			/// <summary>
			/// Depth defaults to window layer 13 and ShowImmediate to true, so only AllowAbort has
			/// to be given.
			/// </summary>
			public InitializationData(bool allowAbort, bool showImmediate = true, int depth = 13, string initiatorKey = null)
			{
				AllowAbort = allowAbort;
				ShowImmediate = showImmediate;
				Depth = depth;
				InitiatorKey = initiatorKey;
			}
		}

		public class Factory : PlaceholderFactory<InitializationData, IProgressBox> { }
	}
}
