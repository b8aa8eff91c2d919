// Nahrada (stand-in) za balik CsvTextFieldParser (NotVisualBasic.FileIO), ktory tu nie je k dispozicii.
// Ma iba to, co vola InputRevolut; samotne citanie CSV robi balik CsvHelper.
using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace NotVisualBasic.FileIO
{
	public class CsvTextFieldParser : IDisposable
	{
		private readonly StreamReader reader;
		private readonly CsvParser parser;
		private bool hasRecord;

		public bool TrimWhiteSpace { get; set; }

		public CsvTextFieldParser(string path)
		{
			reader = new StreamReader(path);
			parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture));
			hasRecord = parser.Read();
		}

		public bool EndOfData
		{
			get { return !hasRecord; }
		}

		public string[] ReadFields()
		{
			if (!hasRecord) return null;
			string[] fields = parser.Record;
			hasRecord = parser.Read();
			return TrimWhiteSpace ? Array.ConvertAll(fields, f => f.Trim()) : fields;
		}

		public void Dispose()
		{
			parser.Dispose();
			reader.Dispose();
		}
	}
}
