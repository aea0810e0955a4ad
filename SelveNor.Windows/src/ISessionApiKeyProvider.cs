using System;

namespace SelveNor
{
	/// <summary>
	/// Signs in through a browser session and receives the API key the login page hands back.
	/// </summary>
	public interface ISessionApiKeyProvider : IDisposable
	{
		/// <summary>
		/// The key received, or null while none has arrived.
		/// </summary>
		string ApiKey { get; }

		/// <summary>
		/// Sets the login page to open.
		/// </summary>
		void SetUri(Uri uri);

		/// <summary>
		/// Opens the login page outside the application.
		/// </summary>
		bool OpenExternalWindow();

		/// <summary>
		/// Waits until the key has been received.
		/// </summary>
		void Run();
	}
}
