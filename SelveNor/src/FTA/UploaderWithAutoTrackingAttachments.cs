/*
 * An uploader that tracks attachment ids it uploads or is given, and uses them when no attachment
 * list is passed in. On dispose, tracked attachments that were never confirmed are deleted where
 * possible.
 */
using System;
using System.Collections.Generic;

namespace SelveNor.FTA
{
	public class UploaderWithAutoTrackingAttachments : Uploader, IUploaderSession
	{
		private readonly HashSet<string> _attachmentsConfirmed = new HashSet<string>();
		private readonly HashSet<string> _attachments = new HashSet<string>();

		public UploaderWithAutoTrackingAttachments(IClassFactory factory, SharedSettings overloadedSettings)
			: base(factory)
		{
			SelectedSettings = overloadedSettings;
		}

		protected override IEnumerable<string> ResolveAttachments(IEnumerable<string> sourceAttachments)
		{
			return sourceAttachments ?? _attachments;
		}

		public void AddAttachment(string id)
		{
			_attachments.Add(id);
			ConfirmAttachment(id);
		}

		public void ConfirmAttachment(string id)
		{
			_attachmentsConfirmed.Add(id);
		}

		public void AddAttachments(IEnumerable<string> ids)
		{
			if (ids == null) return;
			foreach (var id in ids)
			{
				AddAttachment(id);
			}
		}

		public void Restart()
		{
			// Only the tracked ids are cleared; confirmations are kept.
			_attachments.Clear();
		}

		protected override void ConfirmAttachmentUsage(string attachmentId)
		{
			_attachmentsConfirmed.Add(attachmentId);
			base.ConfirmAttachmentUsage(attachmentId);
		}

		protected override void Dispose(bool isDisposing)
		{
			// Delete failures are swallowed, and the id is still removed from the tracked set.
			_attachments.RemoveWhere(id =>
				{
					if (!_attachmentsConfirmed.Contains(id))
					{
						try
						{
							DeleteAttachment(id);
						}
						catch (Exception) { }
						return true;
					}
					return false;
				});
			base.Dispose(isDisposing);
		}

		protected override void OnAttachmentUploaded(string attachmentId)
		{
			// Uploaded ids are tracked but not confirmed, so they are deleted on dispose unless
			// confirmed later.
			_attachments.Add(attachmentId);
		}
	}
}
