/*
 * Holds the program's options, loading them from a per-user registry key in the constructor and
 * writing them back in Save. Each scalar option is snapshotted right after loading, and Save
 * writes a value only when it differs from that snapshot or is missing from the key. Name and
 * account pairs are kept in two parallel lists, read from a subkey and rewritten there only when
 * AddRevolutAccount was called on this instance.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace pos2camt54
{
    public class ProgramSettings
    {
        public const string OUTFORMAT_CAMT54 = "XML (ČSOB)";
        public const string OUTFORMAT_TRX = "TRX";
        public const string OUTFORMAT_C53 = "XML (C53)";
        public const string OUTFORMAT_AXAS = "CSV (ČSOB)";
        public const string OUTFORMAT_PAYU = "PayU (STORMWARE)";

        /// <summary>
        /// Snapshots taken at the end of the constructor, which Save compares against to skip
        /// unchanged values. They are readonly and are not refreshed after Save.
        /// </summary>
        private readonly string orig_OutputDirectory, orig_OutputFormat;
        private readonly bool orig_SaveToOriginal, orig_C53_joinFiles, orig_ExportEmptyTags, orig_ExportAccountToName;
        private readonly int orig_WindowX, orig_WindowY, orig_AxaSNumber;

        public const string REGISTRY_PATH = @"SOFTWARE\Evnelor\pos2xml";

        public string OutputDirectory { get; set; }
        public string OutputFormat { get; set; }
        public bool SaveToOriginal { get; set; }
        public int WindowX { get; set; }
        public int WindowY { get; set; }
        public bool C53_joinFiles { get; set; }
        public bool ExportEmptyTags { get; set; }
        public bool ExportAccountToName { get; set; }
        public int AxaSNumber{ get; set; }
        /// <summary>
        /// Parallel lists: index c of RevolutNames belongs with index c of RevolutAccounts, so both
        /// must grow together, as AddRevolutAccount does.
        /// </summary>
        public List<string> RevolutNames;
        public List<string> RevolutAccounts;
        /// <summary>
        /// Set only by AddRevolutAccount. Edits made directly to the public lists do not set it, so
        /// Save does not write them.
        /// </summary>
        private bool orig_RevolutAccountsChanged;

        /// <summary>
        /// Without the registry key, the defaults are an empty output directory, the first format,
        /// AxaSNumber 1, false flags and a window position of 0, 0. With the key present, a missing
        /// OutputDirectory value becomes "." instead.
        /// </summary>
        public ProgramSettings()
        {
			OutputDirectory = string.Empty;
			OutputFormat = OUTFORMAT_CAMT54;
            AxaSNumber = 1;
            RevolutNames = new List<string>();
            RevolutAccounts = new List<string>();

            // load all values from registry
            using (RegistryKey regkey = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, false))
            {
                if (regkey != null)
                {
                    OutputDirectory = (string)regkey.GetValue("OutputDirectory", @".");
                    OutputFormat = (string)regkey.GetValue("OutputFormat", OUTFORMAT_CAMT54);
                    // Flags are stored as DWORD values, and any non-zero value reads back as true.
                    // The casts expect DWORD and string kinds and would throw on a value of
                    // another kind.
                    SaveToOriginal = (int)regkey.GetValue("SaveToOriginal", 0) != 0;
                    C53_joinFiles = (int)regkey.GetValue("C53_joinFiles", 0) != 0;
                    ExportEmptyTags = (int)regkey.GetValue("ExportEmptyTags", 0) != 0;
                    ExportAccountToName = (int)regkey.GetValue("ExportAccountToName", 0) != 0;
                    WindowX = (int)regkey.GetValue("WindowX", 0);
                    WindowY = (int)regkey.GetValue("WindowY", 0);
                    AxaSNumber = (int)regkey.GetValue("AxaSoftNumber", 1);

                    // Revolut accounts
                    using (RegistryKey regsubkey = regkey.OpenSubKey("RevolutAccounts", false))
                    {
                        if (regsubkey != null)
                        {
                            foreach (string value in regsubkey.GetValueNames())
                            {
                                // A value that is literally x is skipped, because x also serves as
                                // the default meaning no data. Each value name becomes an account
                                // name.
                                string acc = (string)regsubkey.GetValue(value, "x");
                                if (!acc.Equals("x"))
                                {
                                    RevolutAccounts.Add(acc);
                                    RevolutNames.Add(value);
                                }
                            }
                        }
                    }

                }
            }
            orig_SaveToOriginal = SaveToOriginal;
            orig_OutputDirectory = OutputDirectory;
            orig_OutputFormat = OutputFormat;
            orig_C53_joinFiles = C53_joinFiles;
            orig_ExportEmptyTags = ExportEmptyTags;
            orig_ExportAccountToName = ExportAccountToName;
            orig_WindowX = WindowX;
            orig_WindowY = WindowY;
            orig_AxaSNumber = AxaSNumber;

            orig_RevolutAccountsChanged = false;
        }

        public void AddRevolutAccount(string name, string account)
        {
            RevolutNames.Add(name);
            RevolutAccounts.Add(account);
            orig_RevolutAccountsChanged = true;
        }

        /// <summary>
        /// A linear search that returns the account for the first matching name, or an empty string
        /// when none matches. The comparison is exact and case-sensitive.
        /// </summary>
        public string GetRevolutAccount(string name)
        {
            for (int c = 0; c < RevolutNames.Count; c++)
                if (RevolutNames[c] == name)
                    return RevolutAccounts[c];
            return string.Empty;
        }

        public void Save()
        {
            // only write changed values
            using (RegistryKey regkey = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                // Comparing with the snapshot avoids rewriting unchanged values, while the null
                // check still writes any value the key lacks, so the first Save fills in every
                // option. Booleans passed with the DWord kind are stored as 1 or 0.
                if (SaveToOriginal != orig_SaveToOriginal || regkey.GetValue("SaveToOriginal") == null)
                    regkey.SetValue("SaveToOriginal", SaveToOriginal, RegistryValueKind.DWord);
                if (OutputDirectory != orig_OutputDirectory || regkey.GetValue("OutputDirectory") == null)
                    regkey.SetValue("OutputDirectory", OutputDirectory, RegistryValueKind.String);
                if (OutputFormat != orig_OutputFormat || regkey.GetValue("OutputFormat") == null)
                    regkey.SetValue("OutputFormat", OutputFormat, RegistryValueKind.String);
                if (C53_joinFiles != orig_C53_joinFiles || regkey.GetValue("C53_joinFiles") == null)
                    regkey.SetValue("C53_joinFiles", C53_joinFiles, RegistryValueKind.DWord);
                if (ExportEmptyTags != orig_ExportEmptyTags || regkey.GetValue("ExportEmptyTags") == null)
                    regkey.SetValue("ExportEmptyTags", ExportEmptyTags, RegistryValueKind.DWord);
                if (ExportAccountToName != orig_ExportAccountToName || regkey.GetValue("ExportAccountToName") == null)
                    regkey.SetValue("ExportAccountToName", ExportAccountToName, RegistryValueKind.DWord);
                if (WindowX != orig_WindowX || regkey.GetValue("WindowX") == null)
                    regkey.SetValue("WindowX", WindowX, RegistryValueKind.DWord);
                if (WindowY != orig_WindowY || regkey.GetValue("WindowY") == null)
                    regkey.SetValue("WindowY", WindowY, RegistryValueKind.DWord);
                if (AxaSNumber != orig_AxaSNumber || regkey.GetValue("AxaSoftNumber") == null)
                    regkey.SetValue("AxaSoftNumber", AxaSNumber, RegistryValueKind.DWord);

                // Revolut accounts: rewrite all values
                if (orig_RevolutAccountsChanged && RevolutNames.Count > 0)
                {
                    // Each pair is written as a value named after the account name, so a repeated
                    // name overwrites the earlier one and the last pair wins. Existing values that
                    // are not in the list are left untouched.
                    using (RegistryKey regsubkey = regkey.CreateSubKey("RevolutAccounts", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        for (int c = 0; c < RevolutNames.Count; c++)
                            regsubkey.SetValue(RevolutNames[c], RevolutAccounts[c], RegistryValueKind.String);
                    }
                }
            }
        }
    }
}
