/*
 * Runs one command-line operation against a file transfer service. Properties configure the work,
 * then DoWork creates an uploader, logs in or initialises it, checks the files and the expiry, and
 * branches on WorkerMode. The branches get an API key, create a file request or file link, send
 * files to a file drop, download messages, or upload and send a message. UploadAttachment depends
 * on currentUploader, which DoWork sets only while its uploader is alive, so it must be called
 * from within DoWork. FileData records each source file and the attachment id it receives.
 * FileUploadException carries that FileData, including through serialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace SelveNor
{
	using FTA;


	/// <summary>
	/// Summary description for Worker.
	/// </summary>
	internal sealed class Worker : IDisposable
	{
		/// <summary>
		/// The console output mode ,used to control output of console
		/// </summary>
		public ConsoleOutputMode Mode { get; set; }

		/// <summary>
		/// True for both verbose levels; it gates the progress and status lines printed during
		/// uploads and downloads.
		/// </summary>
		public bool IsVerbose { get { return ( Mode == ConsoleOutputMode.Verbose || Mode == ConsoleOutputMode.ExtendedVerbose ); } }

		/// <summary>
		/// Null until first assigned, and the WorkerMode getter then falls back to UploadAndSend.
		/// </summary>
		private WorkerMode? workerMode = null;
		/// <summary>
		/// Shows whether a mode was ever set, which WorkerMode cannot show because its getter
		/// substitutes the default.
		/// </summary>
		public WorkerMode? WorkerModeRaw { get { return workerMode; } }
		/// <summary>
		/// The mode can be fixed only once: repeating the same value is accepted, but a different
		/// value throws. For example, setting FileLink twice is fine, while FileLink then Download
		/// throws ArgumentException.
		/// </summary>
		public WorkerMode WorkerMode { get { return workerMode ?? WorkerMode.UploadAndSend; } set
			{
				if ( workerMode != null && workerMode.Value != value )
					throw new ArgumentException( string.Format( CultureInfo.CurrentCulture, "WorkerMode has been fixed as {0}, unable to set property value", workerMode.Value ) );
				workerMode = value;
			} }

		public MessageRequestFilter DownloadMessageRequestFilter { get; set; }

		/// <summary>
		/// Skips the recipient check and the send in UploadAndSend, and makes UploadAttachment
		/// confirm each new attachment. FileLink mode forces it to true before uploading.
		/// </summary>
		public bool NoSend { get; set; }
		public bool? BccMyself { get; set; }
		public bool? Multiuse { get; set; }
		/// <summary>
		/// Deletes only source files whose FileData ended up with an attachment id, and only after
		/// the FileDropAnonymous or default branch finishes.
		/// </summary>
		public bool DeleteAfterUpload { get; set; }
		public string DownloadLocation { get; set; }
		/// <summary>
		/// Null falls back to MaxFolderLengthDefault when each message's download folder is
		/// resolved.
		/// </summary>
		public int? DownloadMaxFolderLength { get; set; }
		public bool DownloadDelete { get; set; }
		public bool DownloadOverwrite { get; set; }

		public string EmailFrom { get; set; }
		public string[] EmailTo { get; set; }
		public string[] EmailCc { get; set; }
		public string[] EmailBcc { get; set; }

		/// <summary>
		/// Processed in order. An entry that already holds an AttachmentID skips the local size and
		/// extension checks and is not uploaded again.
		/// </summary>
		private List<FileData> files = new List<FileData>();
		public List<FileData> Files { get { return files; } }
		public void AddFile( FileData data ) { files.Add( data ); }

		private string subject = null;
		public string Subject { get { return subject; } set { subject = value; } }
		private string msg = null;
		public string Message { get { return msg; } set { msg = value; } }

		public SendMessageOptions SendMessageOptions { get; set; }

		/// <summary>
		/// None only calls Init. InitWithKey with a non-empty persisted API key skips the logon
		/// check. Every other case logs on first and then calls Init.
		/// </summary>
		public CheckCredentialsMode NeedCheckCredentials { get; set; }
		public string LoginWithPassword { get; set; }

		/// <summary>
		/// Records an explicit assignment, so an explicitly set null still overrides the settings'
		/// chunk length in UploadAttachment.
		/// </summary>
		private bool chunkLengthSet = false;
		private long? chunkLength = null;
		public long? ChunkLength
		{
			get { return chunkLength; }
			set { chunkLength = value; chunkLengthSet = true; }
		}

		/// <summary>
		/// Defaults to true and is copied to the uploader's NoAutoSaveSettings in DoWork.
		/// </summary>
		private bool noSave = true;
		public bool NoSave { get { return noSave; } set { noSave = value; } }
		internal FileLinkParameters FileLinkParameters;

		/// <summary>
		/// Assigned inside DoWork's using block and cleared afterwards; CheckLogin and
		/// UploadAttachment call through it.
		/// </summary>
		private UploaderWithAutoTrackingAttachments currentUploader;

		/// <summary>
		/// Both paths finish with Init on the current uploader. Only the logon path uses
		/// LoginWithPassword.
		/// </summary>
		private void CheckLogin()
		{
			if ( NeedCheckCredentials == CheckCredentialsMode.InitWithKey
				&& !string.IsNullOrEmpty(Settings.PersistedApiKey) )
			{
				if ( IsVerbose )
					Console.Out.WriteLine( "Checking api key..." );
				currentUploader.Init();
			}
			else
			{
				if ( IsVerbose )
					Console.Out.WriteLine( "Checking login..." );
				currentUploader.CheckLogOn( Settings, LoginWithPassword );
				currentUploader.Init();
			}
		}

		/// <summary>
		/// Writes to standard error when one exists and always to the trace listeners, so the
		/// message is recorded even without a console.
		/// </summary>
		public static void WriteError( string msg )
		{
			if ( Console.Error != null )
				Console.Error.WriteLine( msg );
			Trace.WriteLine( msg );
		}

		public string GetApiKeyParameter { get; set; }

		private bool tolerateReadSettingsFailure; 
		public bool TolerateReadSettingsFailure { get { return tolerateReadSettingsFailure; } set { tolerateReadSettingsFailure = value; } }

		public const int MaxFolderLengthDefault = 200;

		/// <summary>
		/// Get information about sender's email addresses (from, to, cc, bcc)
		/// </summary>
		public IEnumerable<string> AllSenders
		{
			// Yields From first when it is non-empty, then To, Cc and Bcc in that order.
			// FileDropAnonymous takes the first element as the sender, so a missing From falls
			// back to the first recipient.
			get
			{
				if ( !string.IsNullOrEmpty( EmailFrom ) )
					yield return EmailFrom;
				foreach ( var to in GetAllRecipients() )
					yield return to;
			}
		}

		/// <summary>
		/// Returns collection of all recipients, (to,cc,bcc)
		/// </summary>
		private string[] GetAllRecipients()
		{
			// Null arrays are skipped, so the result is an empty array rather than null when no
			// addresses are set.
			List<string> recipients = new List<string>();
			if ( EmailTo != null ) recipients.AddRange( EmailTo );
			if ( EmailCc != null ) recipients.AddRange( EmailCc );
			if ( EmailBcc != null ) recipients.AddRange( EmailBcc );
			return recipients.ToArray();
		}

		/// <summary>
		/// Console logging is attached only in ExtendedVerbose; in other modes the uploader's
		/// logger is left as it is.
		/// </summary>
		public void SetUploader(Uploader uploader)
		{
			if ( Mode == ConsoleOutputMode.ExtendedVerbose )
				uploader.VerboseLogger = Console.Out.WriteLine;
		}

		public void DoWork( IClassFactory factory )
		{
			using ( var uploader = new UploaderWithAutoTrackingAttachments( factory, Settings ) )
			{
				SetUploader( uploader );

				currentUploader = uploader;

				uploader.NoAutoSaveSettings = noSave;
				uploader.TolerateReadSettingsFailure = TolerateReadSettingsFailure;

				// A login failure is held rather than thrown at once, so the FileDrop server check
				// below runs first and its exception takes precedence.
				Exception loginException = null;
				try
				{
					if ( NeedCheckCredentials != CheckCredentialsMode.None )
						CheckLogin();
					else
						uploader.Init();
				}
				catch ( Exception ex )
				{
					loginException = ex;
				}

				// A sequence number of zero or less skips this version check.
				if ( WorkerMode == WorkerMode.FileDropAnonymous && Settings.ServerVersionSequenceNumber > 0 && Settings.ServerVersionSequenceNumber < 20329 )
					throw new NotSupportedException( "FileDrop is not supported: server must be version 2.3.29 or later" );

				if ( loginException == null && Settings.MaxDateExpiration != null && SendMessageOptions.ExpiresAt != null )
				{
					// Counts whole days from today to the expiry date, ignoring the time of day.
					// For example, expiry three days ahead against a limit of 2 gives 3 > 2, and
					// the operation is aborted.
					int expirationDays = (int)SendMessageOptions.ExpiresAt.Value.Date.Subtract( DateTime.Today ).TotalDays;
					if ( expirationDays > Settings.MaxDateExpiration.Value )
						loginException = new InvalidOperationException( string.Format( "Max expiry date set at {0} days, but you are trying to upload files with expiration set at {1} days. Operation aborted", Settings.MaxDateExpiration.Value, expirationDays ) );
				}
				if ( loginException != null )
					throw loginException;

				// check files before uploading anything
				long availableBytes = Settings.MaxFileSizeInBytes;
				// Subtracts the sizes of files not yet uploaded from one shared server limit. With
				// a 100 MB limit and files of 60 MB and 50 MB, the second file fails. Every
				// failure is rewrapped with the file path added to the message.
				foreach ( var fileData in files )
				{
					if ( string.IsNullOrEmpty( fileData.AttachmentID ) )
					{
						try
						{
							var fi = new FileInfo( fileData.SourceFilePath );
							if ( !fi.Exists )
								throw fileData.CreateException( Program.Format( "File {0} does not exist", fileData.SourceFilePath ) );
							availableBytes -= fi.Length;
							if ( availableBytes < 0 )
								throw fileData.CreateException( Program.Format( "File is too large, limit of {0:#,##0} available bytes at the server exceeded when processing file {1}", Settings.MaxFileSizeInBytes, fileData.SourceFilePath ) );
							if ( Settings.BlockedByExtension( fileData.SourceFilePath ) )
								throw fileData.CreateException( Program.Format( "File {0} has disallowed extension or is not of allowed type", fileData.SourceFilePath ) );
						}
						catch ( Exception ex )
						{
							throw fileData.CreateException( ex );
						}
					}
				}

				// Every mode reaches this point only after the checks above, including modes that
				// upload nothing.
				switch ( WorkerMode )
				{
				case WorkerMode.GetApiKey:
					{
						string result = uploader.GetApiKeyForEmail( GetApiKeyParameter );
						if ( Mode != ConsoleOutputMode.Silent )
							Console.Out.Write( result );
					}
					break;
				case WorkerMode.FileRequest:
					// Needs at least one To address and uses only the first. An expiry that is
					// missing or not later than today is sent as null.
					string fileRequestUrl = uploader.CreateFileRequest( new FileRequestParameters
											 {
												 Recipient = EmailTo[0],
												 Subject = Subject ?? "",
												 Message = Message ?? "",
												 SendEmail = !NoSend,
												 ExpiresAt = SendMessageOptions.ExpiresAt.GetValueOrDefault( DateTime.Now ).Date > DateTime.Today ? SendMessageOptions.ExpiresAt : null,
												 BccMyself = BccMyself,
												 Multiuse = Multiuse
											 } );
					if ( Mode != ConsoleOutputMode.Silent )
						Console.Out.Write( fileRequestUrl );
					break;
				case WorkerMode.FileDropAuthenticated:
					throw new NotSupportedException( "Authenticated filedrop is no longer supported. Please use filedrop command." );
				case WorkerMode.FileLink:
					if ( files.Count != 1 )
						throw new InvalidOperationException( "FileLink requires one and only one file" );
					// Forcing NoSend makes UploadAttachment confirm the attachment, since no
					// message will reference it.
					NoSend = true;
					foreach ( var fileInfo in files )
					{
						var attachmentId = UploadAttachment( fileInfo );
						var fileLinkUrl = uploader.CreateFileLink( attachmentId, SendMessageOptions.ExpiresAt, FileLinkParameters );
						if ( IsVerbose || Mode == ConsoleOutputMode.MessageOnly )
							Console.Out.Write( fileLinkUrl );
					}
					break;
				case WorkerMode.FileDropAnonymous:
					string sender = this.AllSenders.FirstOrDefault();
					if ( string.IsNullOrEmpty(sender) )
						throw new InvalidOperationException("From email address not specified");

					foreach ( var fileInfo in files )
					{
						var attachmentId = UploadAttachment( fileInfo );
						// Each uploaded file goes to the file drop in its own call, one attachment
						// at a time.
						if ( !string.IsNullOrEmpty(attachmentId) )
						{
							HttpResponseData response = uploader.SendToFileDrop(
								sender, 
								subject, msg, 
								new[] { attachmentId },
								null
							);
							if ( IsVerbose )
							{
								if ( string.IsNullOrEmpty(response.Response) )
									Console.Out.WriteLine( "Success" );
								else
								{
									Console.Out.WriteLine( "Server returned:");
									Console.Out.WriteLine( response.Response );
								}
							}
						}
					}
					if ( DeleteAfterUpload )
						DeleteFiles( files );
					break;
				case WorkerMode.Download:
					XmlMessageInfoArray messageSet = uploader.GetMessages( DownloadMessageRequestFilter);
					if ( messageSet != null && messageSet.Messages != null )
					{
						foreach ( var mi in messageSet.Messages )
						{
							try
							{
								// first use attachments from this message, if any; otherwise request attachments from service
								XmlAttachmentInfo[] attachments = mi.Attachments;
								if ( attachments == null || attachments.Length == 0 )
								{
									// The full message is fetched only when the listing carried no
									// attachments. A null result leaves nothing to download, and
									// the message is skipped.
									XmlMessage fullMessage = uploader.GetMessage( mi.MessageId, false );
									attachments = fullMessage != null ? fullMessage.Attachments : null;
								}
								if ( attachments != null && attachments.Length > 0 )
								{
									// resolve path locally, e.g. for simplicity continue
									string localPath = mi.ResolvePath( DownloadLocation, DownloadMaxFolderLength ?? MaxFolderLengthDefault );
									// An unresolved folder is reported and the message is skipped
									// without deleting anything on the server.
									if ( string.IsNullOrEmpty(localPath) )
									{
										WriteError( string.Format( "Path location '{0}' cannot be resolved with message {1}", DownloadLocation, mi ) );
										continue;
									}
									if ( !Directory.Exists(localPath) )
										Directory.CreateDirectory( localPath );
									bool downloadError = false;
									foreach ( var a in attachments )
									{
										var uri = a.ResolveUri();
										if ( uri != null )
										{
											string filePath = Path.Combine( localPath, a.FileName );
											// Rejects an attachment name whose normalised path
											// leaves the message folder, such as one with ".."
											// segments. This also blocks server-side deletion for
											// that message.
											if ( !IsInsideFolder( localPath, filePath ) )
											{
												WriteError( string.Format( "Attachment file name '{0}' of message {1} does not resolve to a file within '{2}'", a.FileName, mi, localPath ) );
												downloadError = true;
												continue;
											}
											// An existing file is replaced only with
											// DownloadOverwrite. Otherwise it is skipped, and the
											// skip does not count as an error.
											bool skip = false;
											if ( File.Exists( filePath ) )
											{
												if ( IsVerbose )
													Console.Out.WriteLine( "File '{0}' already exists", filePath );
												if ( DownloadOverwrite )
													File.Delete( filePath );
												else
													skip = true;
											}
											if ( !skip )
											{
												// Each download goes to a ".part" file that is
												// renamed to the final name only after validation
												// passes, so a rejected download never appears under
												// the final name.
												string partFile = filePath + ".part";
												if ( File.Exists( partFile ) )
													File.Delete( partFile );

												if ( IsVerbose )
													Console.Out.WriteLine( "Downloading file '{0}'", filePath );
												uploader.DownloadFile( uri, () => File.Create( partFile ) );
												var ex = XmlAttachmentInfoValidator.ValidateLocalFile( a, partFile );
												if ( ex != null )
												{
													if ( Mode != ConsoleOutputMode.Silent )
														Console.Error.WriteLine( "Error downloading {0} to {1}: {2}", a.Url, partFile, ex.Message );
													filePath = null;
												}
												if ( filePath == null )
												{
													// error downloading attachment, do not delete
													File.Delete( partFile );
													downloadError = true;
												}
												else
													File.Move( partFile, filePath );
											}
										}
									}
									// Server-side attachments are removed only when no attachment
									// of this message hit an error; skipped existing files do not
									// block the delete.
									if ( DownloadDelete && !downloadError )
										uploader.DeleteAttachmentsInMessage( mi.MessageId );
								}
							}
							catch ( Exception ex )
							{
								// Errors are caught per message, so one failed message does not
								// stop the rest from downloading.
								Trace.TraceError( ex.ToString() );
								WriteError( string.Format( "Error while downloading message {0}: {1}", mi, ex.Message ) );
							}
						}
					}
					break;
				default:
					// validate recipients first
					if ( !NoSend && WorkerMode == WorkerMode.UploadAndSend )
					{
						string[] recipients = GetAllRecipients();
						if ( recipients.Length > 0 )
						{
							var recipientErrors = uploader.ValidateRecipients( recipients );
							if ( recipientErrors != null && recipientErrors.Length > 0 )
							{
								WriteError( string.Join( Environment.NewLine, recipientErrors ) );
								// Returns before uploading anything; the using block still
								// disposes the uploader.
								return;
							}
						}
					}

					// now once we know all data provided is correct, upload files
					foreach ( var fileInfo in files )
					{
						// upload and remember attachment id associated with particular file
						UploadAttachment( fileInfo );
					}
					if ( !NoSend && WorkerMode == WorkerMode.UploadAndSend )
					{
						// A null Subject or Message falls back to the default texts.
						var response = uploader.SendMessage( EmailTo, EmailCc, EmailBcc, null, Subject ?? Messages.DefaultSubjectLine, Message ?? Messages.DefaultMessageBody, SendMessageOptions );
						if ( response == null )
						{
							if ( IsVerbose )
								Console.Out.WriteLine( "Message sent, no response from the server" );
						}
						else
						{
							// Silent and AttachmentIdOnly print nothing for the server response.
							switch ( Mode )
							{
							case ConsoleOutputMode.Verbose:
							case ConsoleOutputMode.ExtendedVerbose:
								Console.Out.WriteLine( "Message sent, response from the server is:" );
								Console.Out.WriteLine( response.Value );
								break;
							case ConsoleOutputMode.MessageOnly:
								Console.Out.Write( response.Value );
								break;
							}
						}
					}
					if ( DeleteAfterUpload )
						DeleteFiles( files );
					break;
				}
			}

			currentUploader = null;
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
		public SharedSettings Settings { get; set; }

		/// <summary>
		/// An entry that already has an AttachmentID is only registered with the uploader and
		/// returned unchanged. Otherwise the file is uploaded under its resolved alias, optionally
		/// waited on for scanning, confirmed when NoSend is set, and its new id is stored.
		/// </summary>
		public string UploadAttachment(FileData fileInfo)
		{
			if ( !string.IsNullOrEmpty(fileInfo.AttachmentID) )
			{
				currentUploader.AddAttachment( fileInfo.AttachmentID );
				// attachment was uploaded, do not upload again
				return fileInfo.AttachmentID;
			}

			string fileAlias = fileInfo.ResolveAlias();

			if ( IsVerbose )
				Console.Out.WriteLine( "Uploading '{0}' as '{1}'\r\n", fileInfo.SourceFilePath, fileAlias );

			// use advanced uploader

			var callback = IsVerbose ? (UploadAttachmentCallback)ReportUploadAttachment : null;

			UploadAttachmentSession session;
			// An explicit ChunkLength wins, even when it is null; otherwise the settings' value
			// applies. A non-null length picks an existing session for this path and alias or
			// creates one, and then sets the chunk size. A null length creates a fresh session.
			long? chunkLength = chunkLengthSet ? ChunkLength : Settings.ChunkLengthToUpload;
			if ( chunkLength != null )
			{
				session = currentUploader.UploadStateFactory.PickOrCreateSession( fileInfo.SourceFilePath, fileAlias, false );
				session.ChunkLengthInBytes = chunkLength.Value;
			}
			else
			{
				session = currentUploader.UploadStateFactory.CreateNewSession( fileInfo.SourceFilePath );
				session.FileAlias = fileAlias;
			}

			string attachmentId = currentUploader.UploadAttachment( session, callback, null );
			// Ends the line after the progress reports.
			if ( callback != null )
				Console.Out.WriteLine();

			switch ( Mode )
			{
			case ConsoleOutputMode.Verbose:
			case ConsoleOutputMode.ExtendedVerbose:
				Console.Out.WriteLine( "Attachment uploaded: #{0}", attachmentId );
				break;
			case ConsoleOutputMode.AttachmentIdOnly:
				Console.Out.WriteLine( attachmentId );
				break;
			}
			// Polls until the server reports processing finished or leaves IsProcessed null, then
			// fails the upload if the scan flagged the content as infected.
			if ( WaitForAttachments )
			{
				UploadedAttachmentInfo attachInfo;
				do
				{
					// File drop uploads are queried through the file drop variant of the info
					// call.
					attachInfo = this.WorkerMode == WorkerMode.FileDropAnonymous ? currentUploader.GetAttachmentFileDropInfo( attachmentId ) :  currentUploader.GetAttachmentInfo( attachmentId );
				} while ( attachInfo.IsProcessed != null && attachInfo.IsProcessed == false );
				if ( attachInfo.IsProcessed != null && attachInfo.IsAvInfected == true )
					throw new TransparentException(
						string.Format(
							System.Globalization.CultureInfo.InvariantCulture,
							"Unable to upload file '{0}': content is blocked with error '{1}'. Attachment id is '{2}'.",
							fileInfo.SourceFilePath, attachInfo.AvInfoMessage, attachmentId
						)
					);
			}
			if ( NoSend )
				// do not leave garbage if we generate personal download link or similar
				currentUploader.ConfirmAttachment( attachmentId );
			// Storing the id lets later calls for this FileData reuse it, and makes DeleteFiles
			// consider the file.
			fileInfo.AttachmentID = attachmentId;
			return attachmentId;
		}

		bool waitForAttachments = false;

		public bool WaitForAttachments
		{
			get
			{
				// Needs the flag set and a server that does not explicitly report the scan feature
				// as unsupported; an unknown (null) answer still waits.
				return waitForAttachments && Settings.IsFeatureSupportedRaw(SelveNorServerFeature.AttachmentScanInfo) != false;
			}
			set { waitForAttachments = value; }
		}

		/// <summary>
		/// Both paths are made absolute, and the root gets a trailing separator so that "C:\a" does
		/// not match "C:\ab\x". The prefix test ignores case.
		/// </summary>
		private static bool IsInsideFolder( string folder, string path )
		{
			string root = Path.GetFullPath( folder );
			if ( !root.EndsWith( Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal ) )
				root += Path.DirectorySeparatorChar;
			return Path.GetFullPath( path ).StartsWith( root, StringComparison.OrdinalIgnoreCase );
		}

		private void DeleteFiles( IEnumerable<FileData> toDelete )
		{
			foreach ( var fileInfo in toDelete )
			{
				// Files without an attachment id were never uploaded and are kept. IO errors are
				// reported and the loop continues.
				if ( !string.IsNullOrEmpty( fileInfo.AttachmentID ) )
				{
					try
					{
						var fi = new FileInfo( fileInfo.SourceFilePath );
						if ( fi.Exists )
							fi.Delete();
					}
					catch ( IOException ex )
					{
						Console.Error.WriteLine( "Error deleting file '{0}': {1}", fileInfo.SourceFilePath, ex.Message );
					}
				}
			}
		}

		/// <summary>
		/// The last progress line printed, so repeated callbacks with the same rounded figures
		/// print only once.
		/// </summary>
		private String lastUploadAttachmentReport;

		private void ReportUploadAttachment( FilePositionInfo fileInfo, UploadStatistics stats )
		{
			if ( IsVerbose )
			{
				long uploadedBytes = fileInfo.ChunkUploadedBytes;
				long totalLength = fileInfo.FileLength;
				// A zero-length file reports 100%. For example, 512 of 2048 bytes prints "Uploaded
				// 512/2,048 bytes (25%)".
				double progress = totalLength > 0 ? (double)uploadedBytes / totalLength : 1d;
				string report = string.Format( CultureInfo.InvariantCulture, "Uploaded {0:#,##0}/{1:#,##0} bytes ({2:0%})", uploadedBytes, totalLength, progress );
				if ( report != lastUploadAttachmentReport )
				{
					lastUploadAttachmentReport = report;
					Console.Out.WriteLine( report );
				}
			}
		}
	}

	[Serializable]
	public class FileData
	{
		/// <summary>
		/// Create FileUploadException exception for this particular file
		/// </summary>
		public FileUploadException CreateException( string message )
		{
			return new FileUploadException( message )
			{
				FileData = this
			};
		}

		/// <summary>
		/// Create FileUploadException exception for this particular file
		/// </summary>
		public FileUploadException CreateException( Exception innerException )
		{
			// The inner exception's message is kept in the text and the exception itself as
			// InnerException.
			return new FileUploadException( Program.Format( "Error when processing {0}: {1}", SourceFilePath, innerException.Message ), innerException )
			{
				FileData = this
			};
		}

		public string AttachmentID { get; set; }
		public string SourceFilePath { get; set; }
		public string Alias { get; set; }

		/// <summary>
		/// Returns Alias when it is non-empty, otherwise the file name part of the path, so
		/// "C:\docs\a.txt" gives "a.txt".
		/// </summary>
		public string ResolveAlias()
		{
			if ( !string.IsNullOrEmpty( Alias ) )
				return Alias;
			return Path.GetFileName( SourceFilePath );
		}
	}

	[Serializable]
	public class FileUploadException : InvalidOperationException
	{
		public FileUploadException()
			: base()
		{
		}

		public FileUploadException( string message )
			: base( message )
		{
		}

		public FileUploadException( string message, Exception innerException )
			: base( message, innerException )
		{
		}

		public FileData FileData { get; set; }

		protected FileUploadException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base( info, context )
		{
			// Reads back the FileData stored under the same key that GetObjectData writes, so the
			// failing file survives serialization.
			FileData = info.GetValue( "FileData", typeof( FileData ) ) as FileData;
		}

		public override void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			base.GetObjectData( info, context );
			info.AddValue( "FileData", FileData );
		}
	}

	/// <summary>
	/// Pairs an optional mode with a help flag; a null WorkerMode means no mode was chosen.
	/// </summary>
	internal struct ParameterMode
	{
		public WorkerMode? WorkerMode { get; set; }
		public bool IsHelp { get; set; }
	}
}
