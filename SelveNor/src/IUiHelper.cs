/*
 * Reports an error to the user from either a message or an exception.
 */
using System;

namespace SelveNor {
	public interface IUiHelper {
		void UiNotifyError(string message);
		void UiNotifyError(Exception ex);
	}
}
