using Studio.NorveVik.Models.Account;

namespace Studio.NorveVik.Settings
{
	public interface ISessionSettings
	{
		/// <summary>
		/// The current session's id.
		/// </summary>
		string SessionId { get; set; }

		/// <summary>
		/// Current server tick.
		/// </summary>
		long CurrentServerTick { get; set; }

		/// <summary>
		/// LoggedInUser is settable along with SessionId and CurrentServerTick.
		/// </summary>
		UserAccount LoggedInUser { get; set; }

		/// <summary>
		/// The setter lets the whole delegate be replaced, so any handler already set is lost
		/// unless it is combined in.
		/// </summary>
		SessionIdChangedDelegate SessionIdChanged { get; set; }

		/// <summary>
		/// The delegate is declared inside the interface and takes no arguments; handlers read the
		/// new id from SessionId.
		/// </summary>
		public delegate void SessionIdChangedDelegate();
	}
}
