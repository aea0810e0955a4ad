using System;
using System.Collections.Generic;
using SelveNor.FTA;

namespace SelveNor
{
	#region interface IEnvironmentInformation

	/// <summary>
	/// Abstracts from system.environment to support scenarios of running the library within different
	/// host processes, i.e. the plugin within Outlook.
	/// </summary>
	public interface IEnvironmentInformation
	{
		bool IsStandAloneApplication { get; }
		bool VerboseLoggingEnabled { get; }

		/// <summary>
		/// Bypass aall SSL/TLS checks.
		/// </summary>
		/// <remarks>
		/// good thig to use for troubleshooting, absolutely incorrect for regular use.
		/// </remarks>
		bool AllowInsecureHttps { get; }
		string AppName { get; }
		string AppID { get; }
		bool ModeOutlook2003 { get; }
		/// <summary>
		/// Window handle used as parent for dialogs when running inside the host.
		/// </summary>
		IntPtr ActiveWindowHandle { get; }
		bool IsEmailClient { get; }
		string EmailClientName { get; }
		string EmailClientVersion { get; }
		string TempSubfolder { get; }
		Version AppVersion { get; }
		string AppVersionInformation { get; }
	}

	#endregion

	/// <summary>
	/// Separate interface so the version text can be requested without the full environment
	/// contract.
	/// </summary>
	public interface IEnvironmentInformation2
	{
		string AppVersionInformation { get; }
	}

	#region interface IErrorConverter

	public interface IErrorConverter
	{
		ErrorInfo GetErrorInfo(Exception ex);
	}

	#endregion

	#region interface ISelveNorServiceRequestSettingsData

	/// <summary>
	/// Interface providing access to the file service data.
	/// </summary>
	public interface ISelveNorServiceRequestSettingsData
	{
		string OnetimeApiKey {get; set;}
		string PersistedApiKey {get; set;}
		/// <summary>
		/// Chosen from the one-time and persisted keys; implementations decide the precedence.
		/// </summary>
		string ResolvedApiKey {get;}
		Uri GetUri(string relativePath);
		string DefaultBaseUrl {get; set;}
		string UrlFragment { get; }
		string UserName { get; }
		bool ResolveValidateRecipients();
		/// <summary>
		/// Returns the addresses that fail validation or pass it, depending on the implementation.
		/// </summary>
		IEnumerable<string> ValidateEmailAddresses(IEnumerable<string> emailAddresses);
		bool IsNotUpdateable { get; }
	}

	#endregion
}
