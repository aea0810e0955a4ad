/*
 * Builds the library's exceptions for transparent messages, server errors, upload failures,
 * unexpected responses and missing local files, and maps an exception back to an upload error
 * code.
 */
using System;

namespace SelveNor
{
	public interface IExceptionFactory
	{
		Exception CreateTransparentException(string message, ExceptionType type);
		Exception CreateServerException(string message, HttpResponseData serverResponse);
		Exception CreateUploadException(ErrorInfo errorInfo, Exception ex);
		Exception CreateUnexpectedResponseExceptionWithComment(HttpResponseData response, string comment, Exception innerException);
		Exception CreateUnexpectedResponseException(HttpResponseData response, Exception innerException);
		UploadErrorCode? GetUploadErrorCode(Exception exception);
		System.IO.FileNotFoundException CreateFileNotFoundException(FTA.ILocalFileInfo file);
	}
}
