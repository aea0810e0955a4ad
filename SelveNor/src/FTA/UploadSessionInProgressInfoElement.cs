/*
 * Keeps the upload sessions for one attachment source in a dictionary keyed by session Id, so each
 * Id holds at most one session. The Sessions array property copies the whole set out or replaces
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelveNor.FTA
{
	public class UploadSessionInProgressInfoElement
	{
		public UploadAttachmentSourceInfo SourceInfo { get; set; }

		public void AddSession(UploadAttachmentSession session)
		{
			// A null session or one with an empty Id is dropped silently, and a repeated Id
			// replaces the earlier session.
			if (session != null && session.Id != Guid.Empty)
				sessions[session.Id] = session;
		}

		public int RemoveSessions(Predicate<UploadAttachmentSession> removeAction)
		{
			if (removeAction == null)
				throw new ArgumentNullException("removeAction");

			// Iterates over a copy because removing from a dictionary while enumerating that same
			// dictionary throws.
			var keyValuePairs = new Dictionary<Guid, UploadAttachmentSession>(sessions).ToList();
			int count = 0;
			foreach (KeyValuePair<Guid, UploadAttachmentSession> keyValuePair in keyValuePairs)
			{
				if (removeAction(keyValuePair.Value))
				{
					sessions.Remove(keyValuePair.Key);
					count++;
				}
			}

			return count;
		}

		public bool HasSessions
		{
			get { return sessions.Count > 0; }
		}

		/// <summary>
		/// Gets all available sessions.
		/// </summary>
		public IEnumerable<UploadAttachmentSession> AllSessions
		{
			// This is a live view that reflects later changes, unlike the array copy returned by
			// Sessions.
			get { return sessions.Values; }
		}

		public UploadAttachmentSession[] Sessions
		{
			get
			{
				return new List<UploadAttachmentSession>(sessions.Values).ToArray();
			}

			set
			{
				// Replacing goes through AddSession, so null and empty-Id entries are dropped and,
				// for a duplicate Id, the last one wins.
				sessions.Clear();
				if (value != null)
				{
					foreach (UploadAttachmentSession session in value)
					{
						AddSession(session);
					}
				}
			}
		}

		private Dictionary<Guid, UploadAttachmentSession> sessions = new Dictionary<Guid, UploadAttachmentSession>();
	}
}
