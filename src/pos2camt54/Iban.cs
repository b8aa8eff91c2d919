/*
 * Builds and checks IBANs for Slovak and Czech accounts using the mod-97 check. The letters of the
 * country code become numbers and are appended after the BBAN, followed by 00. The remainder from
 * LongChecksum then gives the two check digits.
 */
using System;

namespace pos2camt54
{
	public sealed class Iban
	{
		public static Iban Instance { get; }

		/// <summary>
		/// Validuje a generuje IBN pre slovenske a cieske banky
		/// </summary>
		private Iban()
		{
		}

		private static string ExpandChars(string chars)
		{
			string result = "";
			foreach (char c in chars)
			{
				if ((c >= 'A') && (c <= 'Z'))
				{
					// Letters map to two-digit numbers starting at A = 10, so SK becomes 2820.
					result = result + (c - 'A' + 10).ToString();
				}
				else
				{
					result = result + chars;
				}
			}
			return result;
		}

		/// <summary>
		/// Computes the mod-97 remainder in pieces so no number exceeds UInt64. It starts with the
		/// first 9 digits, then each step puts the previous two-digit remainder in front of up to 7
		/// more. A 26-digit input is read as chunks of 9, 7, 7 and 3 digits. The result is 98 minus
		/// the final remainder.
		/// </summary>
		private static int LongChecksum(string iban)
		{
			uint Checksum = 0;
			int i = 9;
			string s = iban.Substring(0, i);
			while (i > 0)
			{
				ulong tmp = UInt64.Parse(s);
				iban = iban.Remove(0, i);
				Checksum = (uint)(tmp % 97);
				i = (iban.Length > 7) ? 7 : iban.Length;
				s = String.Format("{0:D2}", Checksum) + iban.Substring(0, i);
			}
			return 98 - (int)Checksum;
		}

		/// <summary>
		/// Funkcia pre vygenerovanie IBAN
		/// </summary>
		public static string IbanFromAccount(string country, string prefix, string account, string bank)
		{
			if (country.Length != 2)
				return "";

			country = country.ToUpper();

			if ((country.Equals("SK") || country.Equals("CZ")))   // Ine formaty su zatial nepredvidane
			{
				// Pads bank to 4, prefix to 6 and account to 10 digits, giving a 20-digit BBAN;
				// non-numeric input makes Int64.Parse throw.
				String bban = String.Format("{0:D4}{1:D6}{2:D10}", Int64.Parse(bank), Int64.Parse(prefix), Int64.Parse(account));
				String iban = String.Format("{0}{1}00", bban, ExpandChars(country));
				return country + String.Format("{0:D2}", LongChecksum(iban)) + bban;
			}
			return String.Empty;
		}


		public static bool ValidateIban(string iban)
		{
			if (iban.Length < 5)
				return false;
			String countryName = iban.Substring(0, 2).ToUpper();
			// Characters 3 and 4 are the stated check digits. The remainder must be all digits,
			// since LongChecksum parses it as numbers.
			int checkSum = Int32.Parse(iban.Substring(2, 2));
			iban = iban.Substring(4);
			if ((countryName.Equals("SK") || countryName.Equals("CZ")))
			{
				iban = String.Format("{0}{1}00", iban, ExpandChars(countryName));
				return checkSum == LongChecksum(iban);
			}
			return false;
		}
	}
}
