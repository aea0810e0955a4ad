/*
 * Describes a directory by whether it exists and the files it yields as ILocalFileInfo.
 */
using System.Collections.Generic;

namespace SelveNor.FTA {
	public interface IDirectoryFileInfo {
		bool Exists { get; }
		IEnumerable<ILocalFileInfo> GetFiles();
	}
}
