/*
 * Defines shared enumerations. In most of them, extra members reuse an earlier member's value, so
 * an alias and its original compare equal and cannot be told apart once stored as a number. Only
 * members marked XmlEnum are flagged for XML serialization.
 */
using System.Xml.Serialization;

namespace SelveNor
{

	#region Enums

	/// <summary>
	/// Numeric values are part of the contract, for example AllowHttp404 equals the HTTP status
	/// code.
	/// </summary>
	public enum ExpectHttpStatus
	{
		ExpectHttpOK = 0,
		AllowHttp404 = 404,
		/// <summary>
		/// 999 lies outside the real HTTP status range, so it cannot clash with a server code.
		/// </summary>
		NoVerification = 999
	}

	/// <summary>
	/// The numeric values may be persisted in settings, so do not renumber members.
	/// </summary>
	public enum ApiKeySource
	{
		[XmlEnum] None = 0,
		[XmlEnum] Manual = 1,
		[XmlEnum] SAML = 2,
		[XmlEnum] WinAuthProxy = 3,
        [XmlEnum] Session = 4,
		Saml = SAML,
		/// <summary>
		/// Aliases add names only; WebLogin is stored as 4, the same as Session.
		/// </summary>
		WebLogin = Session,
		UserCredentials = Manual,
		AutoMigrate = WinAuthProxy,
	}

	public enum AppModule
	{
		Unknown = 0,
		OutlookAddin = 1,
		WindowsExternalUploaderAgent = 2,
		SelveNorWindowsAgent = WindowsExternalUploaderAgent
	}

	public enum FileRequestCcRecipientsMode
	{
		[XmlEnum] Default = 0,
		[XmlEnum] Warn = 1,
		[XmlEnum] Silent = 2,
		[XmlEnum] Error = 3,
		Copy = Silent,
		Prompt = Warn
	}

	public enum AutoUploadWhenSendEmail
	{
		[XmlEnum] NoAction = 0,
		[XmlEnum] AllowDisplayForm = 1,
		[XmlEnum] AllowAutoUpload = 2,
		None = NoAction,
		Automatic = AllowAutoUpload,
		/// <summary>
		/// Never, None and NoAction are all 0.
		/// </summary>
		Never = NoAction
	}

	public enum AutoUploadRuleMode
	{
		[XmlEnum] None = 0,
		[XmlEnum] AutoUploadWhenNoRecipients = 1,
		[XmlEnum] RequireAtLeastOneValidRecipient = 2,
		Include = AutoUploadWhenNoRecipients,
		Exclude = RequireAtLeastOneValidRecipient
	}

	public enum CheckCredentialsLevel
	{
		UriOnly = 0,
		UriAndKey = 1,
		/// <summary>
		/// These aliases all equal UriAndKey, leaving two distinct levels, 0 and 1.
		/// </summary>
		Complete = UriAndKey,
		Full = UriAndKey,
		UseOrCacheExistingActivationKey = UriAndKey
	}

	public enum ExceptionType
	{
		TransparentException = 0,
		ServerException = 1,
		Transparent = TransparentException,
		ClientReported = ServerException
	}

	#endregion

}
