/*
 * Owns a file path and deletes that file on Dispose. The parameterless constructor first creates a
 * new empty temporary file through Path.GetTempFileName.
 */
using System.IO;

namespace AgentPluginCommon.DataObjects
{
	public class TempFile : System.IDisposable
	{
		private readonly string _fileName;

		public TempFile() : this(Path.GetTempFileName())
		{ }

		public TempFile(string filename)
		{
			_fileName = filename;
		}

		public string FileName { get { return _fileName; } }

		public void Dispose()
		{
			File.Delete(_fileName);
		}
	}
}
