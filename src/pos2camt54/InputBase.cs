/*
 * Base for input formats: stores a format name, and Parse throws unless a derived format overrides
 * it.
 */
using System;

namespace pos2camt54
{
	public class InputBaseClass
	{
		public readonly string FormatName;

		public InputBaseClass(string name)
		{
			FormatName = name;
		}

		public virtual CardPaymentFile Parse(string fname, FileSource src, ProgramSettings settings)
		{
			throw new Exception("Parse musi byt implementovane konkretnym formatom");
		}
	}
}
