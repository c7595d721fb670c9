/*
 * Loads outsource data from a file: a configured FileName is used directly, otherwise the user
 * picks one, and cancelling returns null before load3 runs.
 */
using System.Windows.Forms;

using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms {
	public abstract class FileOutsourceLoader : OutsourceLoader {
		public FileOutsourceLoader(OutsourceNut source, bool learnMode, NutGroup nutGroup) : base(source, learnMode, nutGroup) {
		}

		protected abstract AxDataSet load3(string filename, bool overwriteMappings);

		protected sealed override AxDataSet load2(bool overwriteMappings) {
			string filename = source.FileName;
			if (filename == null || filename.Length == 0)
				filename = AskUserForFileName(source);
			if (filename == null)
				return null;
			return load3(filename, overwriteMappings);
		}
	}
}
