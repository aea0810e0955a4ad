/*
 * Exposes how email bodies are uploaded and how subject lines are transformed.
 */
using SelveNor.FTA;

namespace SelveNor
{
	#region interface IEmailInjectSettings

	public interface IEmailInjectSettings
	{
		UploadMessageBodyMode UploadMessageBodyMode { get; }
	}

	#endregion

	public interface IEmailTransformation
	{
		string TransformSubjectLine(string subjectLine);
	}
}
