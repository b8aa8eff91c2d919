using System;
using System.Windows.Forms;

namespace pos2camt54
{
	/// <summary>
	/// Flags: values combine bitwise, so BackupFailed | WriteFailed gives 3.
	/// </summary>
	[Flags]
	public enum Errors
	{
		NoError = 0, BackupFailed = 1, WriteFailed = 2
	}

	/// <summary>
	/// = Odkial subor prislo pre pos2xml.exe=
	/// </summary>
	public enum FileSource
	{
		FileFromUnknownSource = 0, FileFromCommandLine = 1, FileFromOpenDialog = 2, FileFromDragDrop = 3
	}
}
