using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SelveNor.FTA
{
	/// <summary>
	/// Client of the file-transfer server: every request to the server goes through this class.
	/// Requests carry the API key as "Authorization: Bearer KEY"; a log-on sends
	/// "Authorization: Basic base64(user:password)".
	/// </summary>
	public class Uploader : IDisposable
	{
		private readonly IClassFactory _factory;
		private readonly KeySession _keySession = new KeySession();
		private SharedSettings _selectedSettings;
		private IUploadAttachmentState _uploadState;

		public Uploader(IClassFactory factory)
			: this(factory, false)
		{
		}

		/// <param name="noAutoSaveSettings">True when the caller saves the settings itself.</param>
		public Uploader(IClassFactory factory, bool noAutoSaveSettings)
		{
			if (factory == null) throw new ArgumentNullException(nameof(factory));
			_factory = factory;
			NoAutoSaveSettings = noAutoSaveSettings;
		}

		/// <summary>
		/// Settings used instead of the provider's current settings when set.
		/// </summary>
		public SharedSettings SelectedSettings
		{
			get { return _selectedSettings; }
			set
			{
				_selectedSettings = value;
				_keySession.Reset();
			}
		}

		private SharedSettings Settings => _selectedSettings ?? SettingsProvider.CurrentSettings;

		public ISettingsProvider SettingsProvider => _factory.SettingsProvider;

		/// <summary>
		/// Receives one line for each request and response when set.
		/// </summary>
		public Action<string> VerboseLogger { get; set; }

		public bool NoAutoSaveSettings { get; set; }

		/// <summary>
		/// When set, Init keeps the cached settings if the server's settings cannot be read.
		/// </summary>
		public bool TolerateReadSettingsFailure { get; set; }

		/// <summary>
		/// Clears the API key this session holds, so the next request reads it from the settings.
		/// </summary>
		public IResetHandler ResetKeyHandler => _keySession;

		public IUploadAttachmentState UploadStateFactory
		{
			get
			{
				if (_uploadState == null)
				{
					_uploadState = _factory.CreatePolicy<IFactory<IUploadAttachmentState>>().Create();
				}
				return _uploadState;
			}
		}

		private IContentEncodingService Encoding => _factory.CreatePolicy<IContentEncodingService>();

		#region Settings and log-on

		/// <summary>
		/// Reads the server's settings for the current user into the settings.
		/// </summary>
		public void Init()
		{
			try
			{
				ReadSettings(Settings);
			}
			catch (Exception ex) when (TolerateReadSettingsFailure)
			{
				Utils.Trace(ex);
				Log("Reading settings from the server failed, cached settings are used: " + ex.Message);
			}
		}

		public void ReadSettings(SharedSettingsData settings)
		{
			var uri = settings.GetUri("user");
			var response = Send("GET", uri, RequestType.NormalRequest, BearerFor(settings.ResolvedApiKey), null);
			ApplySettingsDocument(Encoding.CreateParser(response), uri, settings);
		}

		/// <summary>
		/// Logs on with the settings' user name and the password, and keeps the API key and its
		/// expiry the server gives in the settings.
		/// </summary>
		public void CheckLogOn(SharedSettingsData settings, string password)
		{
			var uri = settings.GetUri("user");
			var credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(settings.UserName + ":" + password));
			var response = Send("GET", uri, RequestType.ActualAuthenticate, "Basic " + credentials, null);
			var parser = Encoding.CreateParser(response);
			var apiKey = parser.GetData("user/api_key");
			if (string.IsNullOrEmpty(apiKey))
				throw _factory.CreatePolicy<IExceptionFactory>().CreateUnexpectedResponseException(response, null);

			settings.PersistedApiKey = apiKey;
			settings.ApiKeyExpiresData = parser.GetData("user/api_key_expires_at");
			_keySession.Reset();
			ApplySettingsDocument(parser, uri, settings);
			if (!NoAutoSaveSettings)
				SettingsProvider.Save();
		}

		public string GetApiKeyForEmail(string email)
		{
			var response = Send("GET", Settings.GetUri("api_key?email=" + Uri.EscapeDataString(email ?? "")), RequestType.NormalRequest, Bearer(), null);
			return Encoding.CreateParser(response).GetData("user/api_key");
		}

		/// <summary>
		/// Reads the settings of an anonymous file drop from its absolute URL; the result's base URL
		/// is the drop's (with a trailing slash, so relative paths go under it), so uploads and
		/// messages go to the drop.
		/// </summary>
		public SharedSettings GetFileDropInfo(Uri fileDropUrl)
		{
			var settings = new SharedSettings { DefaultBaseUrl = fileDropUrl.ToString().TrimEnd('/') + "/" };
			SettingsProvider.SettingsWorker.Update(settings);
			var response = Send("GET", fileDropUrl, RequestType.NormalRequest, null, null);
			ApplySettingsDocument(Encoding.CreateParser(response), fileDropUrl, settings);
			return settings;
		}

		/// <summary>
		/// Asks the server at baseUri, without a key, what log-on flows it offers
		/// (GET capabilities: isVersion37, saml, web_auth_url, web_logout_url, saml_auth_url,
		/// saml_logout_url, api_enabled). A server without this document answers with an error.
		/// </summary>
		public ServerCapabilities GetServerCapabilities(Uri baseUri)
		{
			if (baseUri == null) throw new ArgumentNullException(nameof(baseUri));
			var uri = new Uri(new Uri(baseUri.ToString().TrimEnd('/') + "/"), "capabilities");
			var parser = Encoding.CreateParser(Send("GET", uri, RequestType.NormalRequest, null, null));
			ServerSAML saml;
			return new ServerCapabilities
			{
				Supported = IsTrue(parser.GetData("capabilities/isVersion37")) ?? false,
				SAML = Enum.TryParse(parser.GetData("capabilities/saml"), true, out saml) ? saml : ServerSAML.Unsupported,
				WebAuthUrl = parser.GetData("capabilities/web_auth_url"),
				WebLogoutUrl = parser.GetData("capabilities/web_logout_url"),
				SamlAuthUrl = parser.GetData("capabilities/saml_auth_url"),
				SamlLogoutUrl = parser.GetData("capabilities/saml_logout_url"),
				ApiEnabled = IsTrue(parser.GetData("capabilities/api_enabled")) ?? true
			};
		}

		/// <summary>
		/// Ends the web log-on session of the API key, at the address registered for
		/// "/session/api/logout".
		/// </summary>
		public void DeleteSession()
		{
			Send("DELETE", Settings.GetUri("/session/api/logout"), RequestType.NormalRequest, Bearer(), null);
			_keySession.Reset();
		}

		private static bool? IsTrue(string value)
		{
			bool result;
			return bool.TryParse(value, out result) ? result : (bool?)null;
		}

		private void ApplySettingsDocument(IResponseContentParser parser, Uri requestUri, SharedSettingsData settings)
		{
			SettingsProvider.UpdateFromServerResponse(parser, requestUri);
			// A detached copy of the connection data (a sign-in dialog's) has no policies; the
			// provider's settings get the new server values instead.
			var sharedSettings = settings as SharedSettings ?? SettingsProvider.CurrentSettings;
			if (sharedSettings != null && sharedSettings.Settings != null)
			{
				var policyWorker = _factory.CreatePolicy<IPolicyWorker>();
				policyWorker.Settings = sharedSettings.Settings;
				policyWorker.UpdateSettingsFromPolicies(sharedSettings);
			}
		}

		#endregion

		#region Attachments

		/// <summary>
		/// Uploads the session's file, in chunks of ChunkLengthInBytes when the file is larger;
		/// chunks a stored session already sent are skipped. Returns the attachment id.
		/// </summary>
		public string UploadAttachment(UploadAttachmentSession uploadSession, UploadAttachmentCallback callback, CancelUploadHandler cancelUploadDelegate)
		{
			if (uploadSession == null) throw new ArgumentNullException(nameof(uploadSession));
			if (!uploadSession.HasFinished)
			{
				if (string.IsNullOrEmpty(uploadSession.FileAlias))
					uploadSession.FileAlias = Path.GetFileName(uploadSession.SourceFilePath);
				var state = UploadStateFactory;
				if (uploadSession.IsNew)
					uploadSession.UploadStartedUtc = DateTime.UtcNow;
				uploadSession.LastUploadAttemptUtc = DateTime.UtcNow;

				var chunks = uploadSession.CalculateChunks(_factory.CreatePolicy<ILocalFileProvider>());
				if (chunks == null)
				{
					state.RecordUploadAttempt(uploadSession, null);
					uploadSession.UploadedAttachmentInfo = UploadPart(uploadSession, null, 0, callback, cancelUploadDelegate);
				}
				else
				{
					foreach (var chunk in chunks.Where(c => c.State != ChunkUploadState.Uploaded))
					{
						uploadSession.SetChunkState(chunk.Element, ChunkUploadState.Uploading);
						state.RecordUploadAttempt(uploadSession, chunk.Element);
						// Every chunk's reply names the attachment; the last one tells it is assembled.
						uploadSession.UploadedAttachmentInfo = UploadPart(uploadSession, chunk.Element, chunks.Length, callback, cancelUploadDelegate);
						uploadSession.SetChunkState(chunk.Element, ChunkUploadState.Uploaded);
						uploadSession.LastChunkUploadedUtc = DateTime.UtcNow;
						state.UpdateSession(uploadSession);
					}
				}

				var info = uploadSession.UploadedAttachmentInfo;
				if (info == null || string.IsNullOrEmpty(info.Id) || info.IsAssembled == false)
					throw _factory.CreatePolicy<IExceptionFactory>().CreateTransparentException(
						string.Format(CultureInfo.CurrentCulture, "The server did not complete the upload of '{0}'", uploadSession.SourceFilePath), ExceptionType.TransparentException);
				uploadSession.FinishedUploadUtc = DateTime.UtcNow;
				state.UpdateSession(uploadSession);
			}
			OnAttachmentUploaded(uploadSession.UploadedAttachmentId);
			return uploadSession.UploadedAttachmentId;
		}

		private UploadedAttachmentInfo UploadPart(UploadAttachmentSession uploadSession, ChunkInfoElement? chunk, int chunkCount, UploadAttachmentCallback callback, CancelUploadHandler cancelUploadDelegate)
		{
			var settings = Settings;
			using (var upload = new UploadInterfaceFactory(settings, _factory).CreateUploadInterface())
			{
				upload.FileAlias = uploadSession.FileAlias;
				upload.CancelUploadHandler = cancelUploadDelegate;
				if (callback != null)
					upload.UploadFileInProgress += (sender, e) => callback(e.FilePositionInfo, e.Statistics);
				if (chunk.HasValue)
					upload.SetChunkData(uploadSession.FileAlias, chunk.Value.Id, chunkCount);
				else
					upload.ClearChunkData();
				upload.WriteFile(uploadSession.SourceFilePath, chunk);

				var response = Send("POST", settings.GetUri(upload.RequestUrl), RequestType.UploadAttachments, Bearer(), request =>
				{
					upload.UpdateRequest(request);
					request.SetContentLength(upload.ContentLength);
					request.WithRequestStream(upload.WriteTo);
				});
				if (upload.Canceled)
					throw new OperationCanceledException();
				return upload.ReadAttachmentInfo(response);
			}
		}

		public UploadedAttachmentInfo GetAttachmentInfo(string id)
		{
			return ReadAttachmentInfo(id, Bearer());
		}

		/// <summary>
		/// Attachment info of an anonymous file drop upload: asked without a key.
		/// </summary>
		public UploadedAttachmentInfo GetAttachmentFileDropInfo(string id)
		{
			return ReadAttachmentInfo(id, null);
		}

		/// <summary>
		/// The attachments the user has on the server, offered to be sent again.
		/// </summary>
		public IEnumerable<ResendFileInfo> GetAttachmentInformation()
		{
			var encoding = Encoding;
			var response = Send("GET", Settings.GetUri(encoding.AttachmentServiceRelativeUrl), RequestType.NormalRequest, Bearer(), null);
			return encoding.ParseGetAvailableAttachmentsResponse(response)
				.Select(a => new ResendFileInfo { AttachmentId = a.Id, Alias = a.FileName, FileSize = a.Size })
				.ToArray();
		}

		private UploadedAttachmentInfo ReadAttachmentInfo(string id, string authorization)
		{
			var settings = Settings;
			var response = Send("GET", settings.GetUri("message/attachments/" + Uri.EscapeDataString(id)), RequestType.NormalRequest, authorization, null);
			return UploaderUtilities.ReadResponseAttachmentInfo(Encoding, response, settings);
		}

		public void DeleteAttachment(string id)
		{
			Send("DELETE", Settings.GetUri("message/attachments/" + Uri.EscapeDataString(id)), RequestType.NormalRequest, Bearer(), null);
			_uploadState?.DropAttachment(id);
		}

		/// <summary>
		/// The attachments a message or link refers to; a derived class may fill in its own.
		/// </summary>
		protected virtual IEnumerable<string> ResolveAttachments(IEnumerable<string> sourceAttachments)
		{
			return sourceAttachments ?? Enumerable.Empty<string>();
		}

		/// <summary>
		/// Called for each attachment a message, link or drop now uses.
		/// </summary>
		protected virtual void ConfirmAttachmentUsage(string attachmentId)
		{
		}

		protected virtual void OnAttachmentUploaded(string attachmentId)
		{
		}

		#endregion

		/// <summary>
		/// Runs a piece of work made of several requests, such as uploads followed by the message
		/// that uses them.
		/// </summary>
		public void Execute(Action action)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			action();
		}

		#region Messages

		/// <summary>
		/// Returns error texts for the recipients the allowed domains or the server refuse; empty
		/// when all are accepted.
		/// </summary>
		public string[] ValidateRecipients(string[] recipients)
		{
			var settings = Settings;
			var errors = settings.ValidateEmailAddresses(recipients).ToList();
			if (errors.Count == 0 && settings.ResolveValidateRecipients() && settings.IsFeatureSupported(SelveNorServerFeature.ValidateRecipients))
			{
				var body = Encoding.CreateContentArray("recipients", "recipient", recipients);
				var response = Send("POST", settings.GetUri("recipients/validate"), RequestType.NormalRequest, Bearer(), WriteText(body));
				errors.AddRange(Encoding.CreateParser(response).ReadErrors() ?? new string[0]);
			}
			return errors.ToArray();
		}

		/// <summary>
		/// Sends a message with the given attachments (null: those this uploader resolves) and
		/// returns the footnote the server gives for it, if any.
		/// </summary>
		public FootnoteInfo? SendMessage(string[] to, string[] cc, string[] bcc, string sender, string subject, string body, SendMessageOptions options, IEnumerable<string> attachmentIds = null)
		{
			var attachments = ResolveAttachments(attachmentIds).ToArray();
			var response = Send("POST", Settings.GetUri("messages"), RequestType.NormalRequest, Bearer(), WriteContent("message", s =>
			{
				s.WriteArray("recipients", "recipient", to);
				s.WriteArray("cc", "recipient", cc);
				s.WriteArray("bcc", "recipient", bcc);
				s.WriteField("sender", sender);
				s.WriteField("subject", subject);
				s.WriteField("message", body);
				s.WriteArray("attachments", "attachment", attachments);
				s.WriteField("expires_at", options.ExpiresAt);
				if (options.ExpiresAfterDownloads > 0)
					s.WriteField("expires_after", options.ExpiresAfterDownloads);
				if (options.SecureOption.HasValue)
					s.WriteField("authorization", (int)options.SecureOption.Value);
				s.WriteField("notify", (int)options.NotifyRecipients);
				s.WriteField("private_message", options.PrivateMessage);
			}));
			foreach (var id in attachments)
				ConfirmAttachmentUsage(id);

			var parser = Encoding.CreateParser(response);
			var footnote = new FootnoteInfo
			{
				Plaintext = parser.GetData("message/footnote/plaintext"),
				Html = parser.GetData("message/footnote/html")
			};
			if (footnote.Plaintext == null && footnote.Html == null)
				return null;
			return footnote;
		}

		/// <summary>
		/// Sends the uploaded files to the owner of the anonymous file drop the settings point to.
		/// </summary>
		public HttpResponseData SendToFileDrop(string sender, string subject, string message, string[] attachmentIds, string[] cc)
		{
			var attachments = ResolveAttachments(attachmentIds).ToArray();
			var response = Send("POST", Settings.GetUri("messages"), RequestType.NormalRequest, null, WriteContent("message", s =>
			{
				s.WriteField("sender", sender);
				s.WriteField("subject", subject);
				s.WriteField("message", message);
				s.WriteArray("cc", "recipient", cc);
				s.WriteArray("attachments", "attachment", attachments);
			}));
			foreach (var id in attachments)
				ConfirmAttachmentUsage(id);
			return response;
		}

		/// <summary>
		/// Creates a download link for one uploaded attachment and returns its URL.
		/// </summary>
		public string CreateFileLink(string attachmentId, DateTime? expiresAt, FileLinkParameters parameters)
		{
			var response = Send("POST", Settings.GetUri("filelinks"), RequestType.NormalRequest, Bearer(), WriteContent("filelink", s =>
			{
				s.WriteField("attachment_id", attachmentId);
				s.WriteField("expires_at", expiresAt);
				s.WriteField("password", parameters.Password);
				s.WriteField("require_authentication", parameters.RequireAuthentication);
				s.WriteField("download_receipt", parameters.RequestDownloadReceipt);
			}));
			ConfirmAttachmentUsage(attachmentId);
			return Encoding.CreateParser(response).GetData("filelink/url");
		}

		/// <summary>
		/// Creates a request for files from one recipient and returns its URL.
		/// </summary>
		public string CreateFileRequest(FileRequestParameters parameters)
		{
			var response = Send("POST", Settings.GetUri("filerequests"), RequestType.NormalRequest, Bearer(), WriteContent("filerequest", s =>
			{
				s.WriteField("recipient", parameters.Recipient);
				s.WriteField("subject", parameters.Subject);
				s.WriteField("message", parameters.Message);
				s.WriteField("send_email", parameters.SendEmail);
				s.WriteField("expires_at", parameters.ExpiresAt);
				s.WriteField("bcc_myself", parameters.BccMyself);
				s.WriteField("multiuse", parameters.Multiuse);
			}));
			return Encoding.CreateParser(response).GetData("filerequest/url");
		}

		/// <summary>
		/// The messages sent to the user, as far as the filter reaches back.
		/// </summary>
		public XmlMessageInfoArray GetMessages(MessageRequestFilter filter)
		{
			var query = filter.RequestQueryString;
			var response = Send("GET", Settings.GetUri("messages.json" + (query != null ? "?" + query : "")), RequestType.NormalRequest, Bearer(), null);
			return Encoding.Deserialize<XmlMessageInfoArray>(response.Response);
		}

		/// <param name="markAsRead">Not used by this server version.</param>
		public XmlMessage GetMessage(string messageId, bool markAsRead)
		{
			var response = Send("GET", Settings.GetUri("messages/" + Uri.EscapeDataString(messageId) + ".json"), RequestType.NormalRequest, Bearer(), null);
			var wrapper = Encoding.Deserialize<XmlMessageWrapper>(response.Response);
			return wrapper?.Message;
		}

		/// <summary>
		/// Writes the file at the URL into the stream openTarget opens, and closes that stream.
		/// </summary>
		public void DownloadFile(Uri uri, Func<Stream> openTarget)
		{
			var request = _factory.CreatePolicy<IHttpRequestServiceFactory>().Create(uri, Settings.Settings);
			request.PrepareRequest(RequestType.NormalRequest);
			request.Method = "GET";
			var authorization = Bearer();
			if (authorization != null)
				request.Authorization = authorization;
			Log("GET " + uri);
			request.WithResponseStream(source =>
			{
				using (var target = openTarget())
				{
					source.CopyTo(target);
				}
			});
		}

		public void DeleteAttachmentsInMessage(string messageId)
		{
			Send("DELETE", Settings.GetUri("messages/" + Uri.EscapeDataString(messageId) + "/attachments"), RequestType.NormalRequest, Bearer(), null);
		}

		#endregion

		#region Requests

		private string Bearer()
		{
			if (_keySession.CurrentKey == null)
				_keySession.CurrentKey = Settings.ResolvedApiKey;
			return BearerFor(_keySession.CurrentKey);
		}

		private static string BearerFor(string apiKey)
		{
			return string.IsNullOrEmpty(apiKey) ? null : "Bearer " + apiKey;
		}

		private Action<IHttpRequestService> WriteText(string text)
		{
			return request =>
			{
				request.ContentType = Encoding.RequestContentType;
				request.WithRequestWriter(writer => writer.Write(text));
			};
		}

		private Action<IHttpRequestService> WriteContent(string rootElementName, Action<IContentSerializer> write)
		{
			return request =>
			{
				var encoding = Encoding;
				request.ContentType = encoding.RequestContentType;
				request.WithRequestWriter(writer =>
				{
					using (var serializer = encoding.CreateContentSerializer(rootElementName, writer))
					{
						write(serializer);
					}
				});
			};
		}

		/// <summary>
		/// Sends one request and reads its response; an error status becomes the exception
		/// UploadHttpReader makes of it.
		/// </summary>
		private HttpResponseData Send(string method, Uri uri, RequestType requestType, string authorization, Action<IHttpRequestService> writeBody)
		{
			var encoding = Encoding;
			var requestFactory = _factory.CreatePolicy<IHttpRequestServiceFactory>();
			var request = requestFactory.Create(uri, Settings.Settings);
			request.PrepareRequest(requestType);
			request.Method = method;
			request.Accept = encoding.RequestContentType;
			if (authorization != null)
				request.Authorization = authorization;
			Log(method + " " + uri);

			var tracer = _factory.TracingModule?.GetRequestTracer(request);
			try
			{
				writeBody?.Invoke(request);
				var reader = new UploadHttpReader(_factory.CreatePolicy<IExceptionFactory>(), encoding, requestFactory)
				{
					Tracer = tracer?.TraceFile
				};
				var response = reader.ReadResponseData(request);
				Log(string.Format(CultureInfo.InvariantCulture, "{0} {1}", response.StatusCode, response.Response));
				return response;
			}
			finally
			{
				tracer?.Dispose();
			}
		}

		private void Log(string line)
		{
			VerboseLogger?.Invoke(line);
		}

		#endregion

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				(_uploadState as IDisposable)?.Dispose();
				_uploadState = null;
			}
		}
	}
}
