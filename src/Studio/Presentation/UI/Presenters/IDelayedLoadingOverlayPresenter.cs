/*
 * Shows a labelled overlay after a delay and returns an IDisposable handle; one overload sets the
 * delay.
 */
using System;

namespace Studio.Presentation.UI.Presenters {
	public interface IDelayedLoadingOverlayPresenter {
		IDisposable ShowAfterDelay(string labelText);
		IDisposable ShowAfterDelay(string labelText, TimeSpan delay);
	}
}
