using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace pos2camt54
{
  public static class HlavnyProgram
  {
    public const string VersionString = "v1.94";

    // hlavne okna, tie su dostupne zvonku
    public static HlavnyForm hlavneokno;
    static ConfigForm konfiguracia;
    
    static readonly string timestamp = DateTime.Now.ToString("yyMMdd_HHmmss_");                 // datum na zaciatku nazvu suboru
    static readonly string dirsep = "" + Path.DirectorySeparatorChar;                           // ako oddelovat adresare v ceste
    static readonly Assembly exe = Assembly.GetExecutingAssembly();                             // aby sme vedeli zverejnit verziu obrazovke
    public const string AppVersion = "Konverzia POS pohybov, POS2XML " + VersionString;         // pove o aplikacii

    static ProgramSettings settings = new ProgramSettings();                                    // nieco ako nastavenie, inicializujeme to AJ AK to priamo nepouzivame
    static LogFile log;                                                                         // logovaci subor
    static readonly List<CardPaymentFile> files = new List<CardPaymentFile>();                  // tuto su ulozene nacitane vstupy spolocne pre vsetky zdroje
    /// <summary>
    /// Order matters: LoadFile tries these in sequence and keeps the first parser that does not
    /// throw, so a lenient parser placed earlier hides the later ones.
    /// </summary>
    static readonly InputBaseClass[] inputs = new InputBaseClass[] {                            // tuto je zoznam vsetkych podporovanych vstupnych formatov
      new InputUnicard("Unicard"),
      new InputRevolut("Revolut")
    };

    /// <summary>
    /// Nacita vybrany (alebo tahany, alebo z prikazoveho riadka) subor 
    /// a skonvertuje ho do vnutornej podoby
    /// </summary>
    /// <param name="filename">meno suboru</param>
    /// <param name="src">zdroj nacitania suboru, ovplyvnuje logovacie hlasenia</param>
    /// <returns>uplne nacitany subor s platbami</returns>
    static CardPaymentFile LoadFile(string filename, FileSource src)
    {
      // format loga v zavislosti na tom ako sme subor dostali
      string fsrc;
      switch (src)
      {
        case FileSource.FileFromDragDrop: fsrc = "potiahnutim na aplikaciu"; break;
        case FileSource.FileFromOpenDialog: fsrc = "vyberom v selektore suborov"; break;
        case FileSource.FileFromCommandLine: fsrc = "z prikazoveho riadku"; break;
        default: fsrc = "z neznameho zdroja"; break;
      }

      string knownformat = string.Empty;          // nazov formatu
      CardPaymentFile result = null;              // vysledok
      // Slot i holds the error of parser i. Failures happen one after another from index 0 until
      // the first success, so the failure counter always matches the parser index.
      string[] inputerrors = new string[inputs.Length];   // vysledky pre citanie, aby sme vedeli pripadne ukazat chyby
      int i = 0;

      // skusame prejst vsetkymi parserami formatu, kym niektory nebude uspesny
      foreach (InputBaseClass ibc in inputs)
      {
        try
        {
          knownformat = ibc.FormatName;
          // A parser signals rejection by throwing. A null result also counts as rejection,
          // because the next line then throws NullReferenceException inside the same try.
          result = ibc.Parse(filename, src, settings);
          result.format = knownformat;
        }
        catch (Exception exc)
        {
          knownformat = string.Empty;
          inputerrors[i] = exc.Message;
          i++;
          continue;
        }
        // vyskakujeme ked sme uspesne nacitali subor, ak je tu exceptiona, tak sa examinacia pokracuje dalej :(
        break;
      }

      // A success leaves knownformat holding the parser's FormatName, so a parser with an empty
      // FormatName would look like a failure here.
      if (knownformat.Equals(string.Empty))
      {
        // ocakovali sme vsetci neuspech
        log.Write("  chybove hlasenia vstupnych formatov:");
        for (i = 0; i < inputs.Length; i++)
        {
          log.Write($"    {inputs[i].FormatName}: {inputerrors[i]}");
        }
        throw new Exception("Neznamy format.");
      }

      // vratili sme uplne spravne nacitanie
      log.Write(string.Format("Nacitanie suboru '{0}', {1}, {2}.", filename, knownformat, fsrc));
      return result;
    }

    /// <summary>
    /// Vyexportuje vsetky zatial nacitane suubory do XML vo formate pre CSOB
    /// </summary>
    /// <param name="outdir">nastavenie pre export aplikacie</param>
    /// <param name="format">vystupny format dat</param>
    /// <param name="interactive">ci chceme emitovat informacie so selektorom suborov</param>
    static void ExportFiles(string outdir, string format, bool interactive)
    {
      // defaultny format
      if (format == "") format = ProgramSettings.OUTFORMAT_CAMT54;

      foreach (CardPaymentFile rec in files)
      {
        // The error state is reset so that a file whose earlier export failed can be exported
        // again. Files the loop never reaches keep their previous value.
        rec.errors = Errors.NoError;

        // outdir is the parameter itself, so once filled here it keeps this value for every later
        // record in the loop.
        if (outdir.Length == 0)
        {
          // ak nemame vystupny adresar, bude to cesta zo spracovaneho suboru
          outdir = Path.GetFullPath(rec.FileName);
        }

        // odstranime poslednu lomitko
        if (outdir.EndsWith(dirsep, StringComparison.Ordinal)) outdir = outdir.Remove(outdir.Length - 1);

        // zaujima nas, ci exportujeme do rozdelenych suborov podla ucty
        List<string> suffices = new List<string>();
        // Splitting by account gives one output per distinct Account, in first-seen order. A file
        // with no store records gets no suffix, so nothing is written for it, yet its errors stay
        // NoError.
        if (settings.ExportAccountToName)
        {
          // zoberieme si vsetky mena pre ucty, ktore je nutne rozdelit
          foreach (CardPaymentStoreRecord strec in rec.StoreRecords)
          {
            if (!suffices.Contains(strec.Account)) suffices.Add(strec.Account);
          }
        }
        else
        {
          // vsetko pojde jednou tak, ze nebudeme menit meno suboru 
          suffices.Add(string.Empty);
        }

        // teraz mame pripravene pozadovane zoznamy
        foreach (string suffix in suffices)
        {
          // These default names stay in effect when no format case below assigns fn. posfile is
          // used only by the C53 export.
          string fn = outdir + dirsep + "nepriradene_meno.txt";
          string posfile = outdir + dirsep + "nepriradene_meno_2.txt";

          if (format != null)
          {
            switch (format)
            {
              case ProgramSettings.OUTFORMAT_C53:
                {
                  // For example, "kasa.pos" with suffix "123" gives "kasa_123_pos.XML" and the POS
                  // companion "kasa_123_POS_pos.XML". The case of the input extension is kept, and
                  // a file without an extension gives "kasa_.XML".
                  string exten = "_" + Path.GetExtension(rec.FileName).TrimStart('.') + ".XML";     // pripona
                  if (suffix.Equals(string.Empty))
                  {
                    fn = outdir + dirsep + Path.GetFileNameWithoutExtension(rec.FileName) + exten;
                    posfile = outdir + dirsep + Path.GetFileNameWithoutExtension(rec.FileName) + "_POS" + exten;
                  }
                  else
                  {
                    fn = outdir + dirsep + Path.GetFileNameWithoutExtension(rec.FileName) + "_" + suffix + exten;
                    posfile = outdir + dirsep + Path.GetFileNameWithoutExtension(rec.FileName) + "_" + suffix + "_POS" + exten;
                  }
                }
                break;
              case ProgramSettings.OUTFORMAT_TRX:
                {
                  // For example, "kasa.pos" gives "kasa_TRX_pos.txt", or "kasa_123_TRX_pos.txt"
                  // with suffix "123".
                  string exten = "_TRX_" + Path.GetExtension(rec.FileName).TrimStart('.') + ".txt";     // pripona
                  if (suffix.Equals(string.Empty))            // jeden suffix, bez buniek
                    fn = outdir + dirsep + Path.GetFileNameWithoutExtension(rec.FileName) + exten;
                  else
                    fn = outdir + dirsep + Path.GetFileNameWithoutExtension(rec.FileName) + "_" + suffix + exten;
                }
                break;
              case ProgramSettings.OUTFORMAT_AXAS:      // jediny pripad ked ignorujeme nazov vstupneho suboru
                {
                  // The name is "CO", then six digits of the file date, then ".COTO". The suffix
                  // is not part of it, so every account of one file, and every file with the same
                  // date, targets the same name.
                  fn = outdir + dirsep + "CO" + rec.FileDate.ToString("yyMMdd", System.Globalization.CultureInfo.InvariantCulture) + ".COTO";
                }
                break;
              case ProgramSettings.OUTFORMAT_CAMT54:      // XML
                {
                  string exten = "_" + Path.GetExtension(rec.FileName).TrimStart('.') + ".XML";     // pripona
                  if (suffix.Equals(string.Empty))            // zvlastny pripad ked ocakavame iba jeden suffix
                  {
                    fn = outdir + dirsep + Path.GetFileNameWithoutExtension(rec.FileName) + exten;
                  }
                  else
                    fn = outdir + dirsep + Path.GetFileNameWithoutExtension(rec.FileName) + "_" + suffix + exten;
                }
                break;
              case ProgramSettings.OUTFORMAT_PAYU:
                {
                  // The output name is only the directory with a trailing separator; the exporter
                  // receives no per-file name.
                  fn = outdir + dirsep;
                }
                break;
              default:
                {
                  if (interactive)
                  {
                    MessageBox.Show("Nebol zvolený výstupný formát!", "CHYBA");
                    // This return leaves the whole method, so the remaining records and suffixes
                    // are not processed and nothing is moved to "original".
                    return;
                  }
                }
                break;
            }
          }
          else
          {
            // nemame format, pri interaktivnom behu koncime
            if (interactive)
            {
              MessageBox.Show("Nebol zvolený výstupný formát!", "CHYBA");
              return;
            }
          }

          try
          {
            // prisposobime atributy pre najpouzitelnejsi vystupny format
            // spravne formuluj systemove setting aj config
            if (format != null)
              switch (format)
              {
                case ProgramSettings.OUTFORMAT_CAMT54:
                  C54Export.LoadData(rec);
                  C54Export.Export(fn, settings, suffix);
                  break;
                case ProgramSettings.OUTFORMAT_TRX:
                  TrxExport.LoadData(rec);
                  TrxExport.Export(fn, suffix);
                  break;
                case ProgramSettings.OUTFORMAT_AXAS:
                  AxaSExport.LoadData(rec);
                  AxaSExport.Export(fn, suffix, settings);
                  break;
                case ProgramSettings.OUTFORMAT_C53:
                  C53Export.LoadData(rec);
                  C53Export.Export(fn, posfile, suffix, settings);
                  break;
                case ProgramSettings.OUTFORMAT_PAYU:
                  PayUExport.LoadData(rec);
                  PayUExport.Export(fn, settings);
                  break;
              }
            log.Write("Subor vyexportovany vo formate '" + format + "' ako '" + fn + "'");
          }
          catch (IOException ioex)
          {
            // nepovedlo sa nam zapisat vystupny subor vo formatoch C53 C54
            rec.errors = Errors.WriteFailed;
            log.Write("NEPODARILO sa vyexportovat subor '" + rec.FileName + "' -> '" + fn + "' (" + ioex.Message + ")");
          }
          catch (Exception fex)
          {
            rec.errors = Errors.WriteFailed;
            log.Write("CHYBA pri vytvarani dat pre vystup, '" + rec.FileName + "' -> '" + fn + "' (" + fex.Message + ")");
          }
        }

        //... podla nastaveni take spravime s originalnymi subormi
        if (settings.SaveToOriginal && rec.errors == Errors.NoError)
        {
          // vystupny adresar bude adresar kde je aj pos subor + /original/ 
          string dest = Path.GetDirectoryName(rec.FileName);
          // A bare file name has an empty directory, so no separator is added. Example:
          // "C:\in\kasa.pos" becomes "C:\in\original\kasa.pos", and "kasa.pos" becomes
          // "original\kasa.pos".
          if (dest.Length > 0) dest += dirsep;
          dest = dest + "original" + dirsep + Path.GetFileName(rec.FileName);
          // This sits outside the try, so a failure to create the folder leaves ExportFiles with
          // an exception. If the folder already exists, nothing happens.
          Directory.CreateDirectory(Path.GetDirectoryName(dest));

          try
          {
            // File.Move throws if the destination already exists, so a second file with the same
            // name in "original" ends as BackupFailed and stays in the list.
            File.Move(rec.FileName, dest);
            log.Write("Subor '" + rec.FileName + "' presunuty: " + dest);
          }
          catch (Exception ex)
          {
            rec.errors = Errors.BackupFailed;
            log.Write("NEPODARILO sa presunut subor '" + rec.FileName + "' -> '" + dest + "' (" + ex.Message + ")");
          }
        }

      }
    }

    /// <summary>
    /// Skontroluje, ci existuje vystupny adresar
    /// </summary>
    /// <returns>pravda, ak existuje</returns>
    static bool ExportFolderExists()
    {
      bool ex = Directory.Exists(settings.OutputDirectory);
      if (!ex)
      {
        MessageBox.Show(
          "Výstupný adresár '" + settings.OutputDirectory + "' neexistuje." + Environment.NewLine + "Vyberte nový v nastaveniach aplikácie!",
          "Výstupný adresár", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
      return ex;
    }

    /// <summary>
    /// Najde nazov suboru v nacitanych suboroch
    /// </summary>
    /// <param name="records">Nacitane subory</param>
    /// <param name="wantedname">Hladany nazov suboru</param>
    /// <returns>pravdu, ak sa tam subor nachadza</returns>
    static bool FindFileName(List<CardPaymentFile> records, string wantedname)
    {
      bool exists = false;
      // The comparison is exact and case-sensitive, so one file reached through a differently
      // spelled path is loaded twice. The loop never stops early.
      foreach (CardPaymentFile fil in records) exists |= fil.FileName == wantedname;
      return exists;
    }

    /// <summary>
    /// Uaktualni v hlavnom okne stav
    /// </summary>
    public static void UpdateStatus()
    {
      int files = HlavnyProgram.files.Count;                                    // pocet spracovanych suborov
      // Stores are counted by distinct name across all loaded files, so equally named stores in
      // different files count once.
      int stores = HlavnyProgram.files.SelectMany(pf => pf.StoreRecords.Select(pr => pr.StoreName)).Distinct().ToList().Count;
      // Only payment records are counted; summary records are left out.
      int trans = HlavnyProgram.files.SelectMany(pf => pf.StoreRecords.Select(pr =>
        pr.TransactionRecords.Count(tr => tr is CardPaymentTransactionRecord)))
        .Sum();

      string bf;
      // Slovak plural forms: "súbor" for 1, "súbory" for 2 to 4, "súborov" for 0 and for 5 or
      // more. The same rule is used for stores and movements below.
      if (files == 1) bf = " súbor";
      else if (files > 1 && files < 5) bf = " súbory";
      else bf = " súborov";

      string bs;
      if (stores == 1) bs = " stredisko";
      else if (stores > 1 && stores < 5) bs = " strediská";
      else bs = " stredísk";

      string bt;
      if (trans == 1) bt = " pohyb";
      else if (trans > 1 && trans < 5) bt = " pohyby";
      else bt = " pohybov";

      hlavneokno.st_text.Text = files + bf + ", " + stores + bs + ", " + trans + bt;
      hlavneokno.st.Refresh();
      // Export is allowed only when at least one payment is loaded, not when only summaries are
      // present.
      hlavneokno.btn_export.Enabled = trans > 0;
    }

    /// <summary>
    /// Spravi update stromovej datovej struktury
    /// </summary>
    static void UpdateFileTab()
    {
      hlavneokno.SuspendLayout();
      hlavneokno.datatable.Nodes.Clear();
      foreach (CardPaymentFile f in files)
      {
        TreeNode treeNode = new TreeNode(f.MerchantName + " (" + f.FileDate.ToShortDateString() + ") [" + f.StoreRecords.Count + "]");

        TreeNode[] sr = new TreeNode[f.StoreRecords.Count];
        for (int g = 0; g < f.StoreRecords.Count; g++)
        {
          CardPaymentStoreRecord csr = f.StoreRecords[g];
          int txns = csr.TransactionRecords.Count(cptr => cptr is CardPaymentTransactionRecord);
          sr[g] = new TreeNode(csr.StoreName + " (" + csr.Account + "/" + csr.BankCode + ") [" + txns + "]");

          TreeNode[] cpt = new TreeNode[csr.TransactionRecords.Count];
          for (int h = 0; h < csr.TransactionRecords.Count; h++)
          {
            CardPaymentTransactionOrSummaryRecord r1 = csr.TransactionRecords[h];
            CardPaymentTransactionRecord t1 = r1 as CardPaymentTransactionRecord;
            if (t1 != null)
            {
              cpt[h] = new TreeNode("Platba " + t1.TimeStamp + " " + t1.CardOrOrder + " (" + t1.Netto + ", provízia " + t1.Provision + ")");
            }
            else
            {
              // Each record must be a payment or a summary. Anything else leaves cpt[h] null, and
              // setting its background below then throws.
              CardPaymentSummaryRecord t2 = r1 as CardPaymentSummaryRecord;
              if (t2 != null) cpt[h] = new TreeNode("Sumár pre " + t2.Assocciation + ", provízia " + t2.Provision);
            }
            // striedave pozadie riadkov
            cpt[h].BackColor = (h % 2 == 0) ? System.Drawing.Color.White : System.Drawing.Color.WhiteSmoke;
          }
          sr[g].Nodes.AddRange(cpt);
          sr[g].BackColor = System.Drawing.Color.AntiqueWhite;
        }
        treeNode.Nodes.AddRange(sr);
        hlavneokno.datatable.Nodes.Add(treeNode);
      }
      hlavneokno.datatable.ExpandAll();
      hlavneokno.ResumeLayout();
    }

    /// <summary>
    /// Reakcia na drag and drop eventy z hlavneho okna
    /// </summary>
    public static void DragDrop(object sender, DragEventArgs e)
    {
      // A drop without file data gives null here, and the view is still refreshed.
      Array filelist = e.Data.GetData(DataFormats.FileDrop) as Array;
      if (filelist != null)
      {
        foreach (object fil in filelist)
        {
          try
          {
            // Files already in the list are skipped without notice, for dragging, the open dialog
            // and the command line alike.
            if (!FindFileName(files, fil.ToString()))
            {
              CardPaymentFile f = LoadFile(fil.ToString(), FileSource.FileFromDragDrop);
              files.Add(f);
            }
          }
          catch (Exception ex)
          {
            MessageBox.Show("Súbor " + fil + " sa nepodarilo načítať" + Environment.NewLine + ex.Message);
            log.Write("Subor " + fil + " sa nepodarilo nacitat(" + ex.Message + ")");
          }
        }
      }
      UpdateFileTab();
      UpdateStatus();
    }

    /// <summary>
    /// Reakcia na click "otvor" v hlavnom okne
    /// </summary>
    public static void Btn_Otvor_Click(object sender, EventArgs e)
    {
      OpenFileDialog openDialog = new OpenFileDialog()
      {
        Filter = "všetky súbory (*.*)|*.*",
        Multiselect = true,
        CheckFileExists = true
      };

      if (DialogResult.OK == openDialog.ShowDialog())
      {
        foreach (string fileName in openDialog.FileNames)
        {
          try
          {
            if (!FindFileName(files, fileName))
            {
              CardPaymentFile file = LoadFile(fileName, FileSource.FileFromOpenDialog);
              files.Add(file);
            }
          }
          catch (Exception ex)
          {
            MessageBox.Show("Súbor " + fileName + " sa nepodarilo načítať" + Environment.NewLine + ex.Message);
            log.Write("Subor " + fileName + " sa nepodarilo nacitat(" + ex.Message + ")");
          }
        }

        UpdateFileTab();
        UpdateStatus();
      }
    }

    /// <summary>
    /// Reakcia na click export v hlavnom okne
    /// </summary>
    public static void Btn_Export_Click(object sender, EventArgs e)
    {
      // Nothing is exported while the configured output folder is missing; the user only gets the
      // warning.
      if (!ExportFolderExists()) return;

      ExportFiles(settings.OutputDirectory, settings.OutputFormat, true);

      // The count must be taken before RemoveAll. Only files with no error are dropped, and failed
      // files stay listed so they can be exported again.
      int exub = files.Count(i => i.errors == Errors.NoError);
      files.RemoveAll(obj => (obj.errors == Errors.NoError));   // vyhodime vsetky, ktore su v poriadku

      UpdateStatus();
      UpdateFileTab();

      // formulacia koncovky
      string bf;
      if (exub == 1) bf = "spracovaný súbor";
      else if (exub > 1 && exub < 5) bf = "spracované súbory";
      else bf = "spracovaných súborov";

      MessageBox.Show(string.Format("Export ukončený, {0} úspešne {1}", exub, bf), "Info",
          MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Reakcia na click konfiguracia v hlavnom okne
    /// </summary>
    public static void Btn_Config_Click(object sender, EventArgs e)
    {
      // This exists only in window mode, because batch mode never creates konfiguracia.
      konfiguracia.ShowDialog(hlavneokno);
    }

    /// <summary>
    /// Reakcia na click koniec v hlavnom okne
    /// </summary>
    public static void Btn_Koniec_Click(object sender, EventArgs e)
    {
      Application.Exit();
    }

    /// <summary>
    /// Main entry pre program
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
      // nastartujeme prostredie aplikacie
      Application.EnableVisualStyles();
      Application.VisualStyleState = System.Windows.Forms.VisualStyles.VisualStyleState.ClientAndNonClientAreasEnabled;
      Application.SetCompatibleTextRenderingDefault(false);
      
      // The log is opened first, so even runs with bad parameters are recorded. A relative name
      // lands in the current working directory.
      log = new LogFile("pos2xml.log", args);
      
      // batchovy mod
      bool batchmode = false;
      bool testmode = false;
      List<string> filemasks = new List<string>();
      // The format starts from the settings. Each format switch overrides it, and the last one on
      // the command line wins.
      string outputformat = settings.OutputFormat;
      string suppliedAccount = "";
      string suppliedBankCode = "";

      // parsujeme prikazovy riadok
      for (int i = 0; i < args.Length; i++)
      {
        if (args [i] == "-batch")
          batchmode = true;
        else if (args [i] == "-test")
          testmode = true;
        else if (args [i] == "-account")
          suppliedAccount = args [++i];
        else if (args [i] == "-bank")
          suppliedBankCode = args [++i];
        else if (args [i] == "-csob" || args [i] == "-camt" || args [i] == "-camt054")
          outputformat = ProgramSettings.OUTFORMAT_CAMT54;
        else if (args [i] == "-trx")
          outputformat = ProgramSettings.OUTFORMAT_TRX;
        else if (args [i] == "-c53")
          outputformat = ProgramSettings.OUTFORMAT_C53;
        else if (args [i] == "-csv" || args [i] == "-csvcsob")
          outputformat = ProgramSettings.OUTFORMAT_AXAS;
        else if (args [i] == "-payu")
          outputformat = ProgramSettings.OUTFORMAT_PAYU;
        else
          filemasks.Add(args[i]);                               // tie nic necakaju, su to samostatne prepinace
      }

      // Test mode is checked before batch mode and ends the program with exit code 0 or 1 without
      // loading files.
      if (testmode)                     // testovaci mod
      {
        log.Write("!!!!! TESTOVACI MOD !!!!!");
        if (!suppliedAccount.Equals("") && !suppliedBankCode.Equals(""))     // test IBAN v nastaveniach
        {
          // umoznuje vyskusat, co by program generoval v IBAN
          string IBAN = Iban.IbanFromAccount("SK", "0", suppliedAccount, suppliedBankCode);
          Console.WriteLine("  Test IBAN: " + suppliedAccount + "/" + suppliedBankCode + "->" + IBAN);
          log.Write("- test IBAN: " + suppliedAccount + "/" + suppliedBankCode + "->" + IBAN);
          return 0;
        }
        else
        {
          Console.WriteLine("Aky test chceme?");
          return 1;
        }
      }

      // prikazovy riadok
      if (batchmode)
      {
        // prave tu je nasa predpokladana syntax:  POS2XML -batch vstup.pos vystupnydir
        bool prepinavchyba = false;
        bool nactychyba = false;
        string inputfilter = string.Empty;
        string outputdir = string.Empty;

        Console.Out.WriteLine(AppVersion);

        // parsujeme prepinace (nezname nastavime ako prepinavchyba)
        foreach (string s in filemasks)
        {
          // In batch mode the first free argument is the input mask and the second is the output
          // folder. A third one is an error.
          if (inputfilter == string.Empty)
            inputfilter = s;
          else if (outputdir == string.Empty)
            outputdir = s;
          else
          {
            log.Write("Dostali sme vela parametrov, potrebujeme iba vstupnu masku a vystupny adresar");
            Console.WriteLine("Dostali sme vela parametrov, potrebujeme iba vstupnu masku a vystupny adresar.");
            prepinavchyba = true;
            break;
          }
        }

        prepinavchyba |= (inputfilter == string.Empty || outputdir == string.Empty);

        // asi sme dostali zle prepinace
        if (prepinavchyba)
        {
          Console.WriteLine("Nemame spravny pocet parametrov.");
          log.Write($"Nemame spravny pocet parametrov");
          return -1;
        }

        // motame tie parametre, do vystupneho adresara by sme mohli aj zapisovat
        if (!Directory.Exists(outputdir))
        {
          Console.WriteLine("Vystupny adresar '{0}' neexistuje", outputdir);
          log.Write($"Vystupny adresar '{outputdir}' neexistuje");
          return -1;
        }

        // nemozeme ruucne nacitat subory, paramtrom su masky suborov, ktore spracujeme
        string[] fileNames;
        // Wildcards work only in the file-name part, because Directory.GetFiles applies the
        // pattern to names. A mask without a folder searches the current directory, and the
        // results are full paths.
        if (inputfilter.Contains("?") || inputfilter.Contains("*"))
        {
          // urcite chcu aby sme pouzili Directory.GetFiles
          string inputdir = Path.GetDirectoryName(inputfilter);
          fileNames = Directory.GetFiles(Path.GetFullPath(string.IsNullOrEmpty(inputdir) ? "." : inputdir), Path.GetFileName(inputfilter));
        }
        else
        {
          // je to vsak prehnane
          fileNames = new string[] { inputfilter };
        }

        foreach (string file in fileNames)
        {
          try
          {
            if (!FindFileName(files, file))
            {
              CardPaymentFile f = LoadFile(file, FileSource.FileFromCommandLine);
              files.Add(f);
            }
          }
          catch (Exception ex)
          {
            log.Write("Subor " + file + " sa nepodarilo nacitat(" + ex.Message + ")");
            // One unreadable file stops the whole batch with exit code -1 before anything is
            // exported.
            nactychyba = true;      // AJ TAKTO, Nevieme co bude znamenat vyvolanie exceptiony.
          }
        }

        // nepovedlo sa to vsetko nacitat
        if (nactychyba)
          return -1;

        ExportFiles(outputdir, outputformat, false);

        // nejaka chyba?
        if (files.Any(rec => rec.errors != Errors.NoError)) return -1;
      }
      else
      {

        // A missing output folder only shows a warning here; the window still opens.
        ExportFolderExists();
        hlavneokno = new HlavnyForm(exe, settings, log);
        konfiguracia = new ConfigForm(settings);

        // pridana moznost otvorit subory z prikazoveho riadku
        foreach (string fil in args)
        {
          try
          {
            if (!FindFileName(files, fil))
            {
              CardPaymentFile f = LoadFile(fil, FileSource.FileFromCommandLine);
              files.Add(f);
            }
          }
          catch (Exception ex)
          {
            log.Write("Subor " + fil + " sa nepodarilo nacitat(" + ex.Message + ")");
          }
        }

        // toto sa vyplni pri dragndrope, open alebo ked priadame subor z prikazoveho riadku
        UpdateFileTab();
        UpdateStatus();
        Application.Run(hlavneokno);
      }
      return 0;
    }
  }

  /// <summary>
  /// triedy pre nacitane metadata
  /// </summary>
  public class CardPaymentFile
  {
    public string FileName;
    public Errors errors;
    public FileSource source;
    public string format;
    public string MerchantNumber;
    public string MerchantName;
    public DateTime FileDate;
    public int FileIndex;
    public List<CardPaymentStoreRecord> StoreRecords;
    public List<CardSpecialCategory> cats;

    public decimal TotalBrutto;
    public decimal TotalProvisions;
    public decimal TotalNetto;
    public decimal TotalCashback;

    public CardPaymentFile(string filename)
    {
      FileName = filename;
      errors = Errors.NoError;
      source = FileSource.FileFromUnknownSource;
      format = string.Empty;
      TotalBrutto = 0.0M;
      TotalNetto = 0.0M;
      TotalProvisions = 0.0M;
      StoreRecords = new List<CardPaymentStoreRecord>();
      cats = new List<CardSpecialCategory>();
    }

    /// <summary>
    /// Hlada konkretny zaznam STOREnycg dat podla mena
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public CardPaymentStoreRecord GetStoreByName(string name)
    {
      foreach (CardPaymentStoreRecord store in StoreRecords)
      {
        // The first store with exactly matching name is returned, case-sensitive, and null if
        // none. name must not be null.
        if (name.Equals(store.StoreName))
          return store;
      }
      return null;
    }
  }

  /// <summary>
  /// Metadata pre jedno store
  /// </summary>
  public class CardPaymentStoreRecord
  {
    public string StoreNumber;                                  // to nie je id, je to len cislo v datovej strukture, pozor!
    public string StoreName;                                    // nazov prevadzky z export suboru
    public string MerchantNumber;                               // asi nepotrebujeme
    public string Account;                                      // ucet
    public string BankCode;                                     // banka
    public string StoreCurrency;                                // mena
    public List<CardPaymentTransactionOrSummaryRecord> TransactionRecords;
    public decimal TotalBrutto;
    public decimal TotalProvisions;
    public decimal TotalNetto;
    public decimal TotalCashback;

    public CardPaymentStoreRecord()
    {
      TotalBrutto = 0.0M;
      TotalNetto = 0.0M;
      TotalProvisions = 0.0M;
      TotalCashback = 0.0M;
      TransactionRecords = new List<CardPaymentTransactionOrSummaryRecord>();
    }

  }

  /// <summary>
  /// Metadata pre konkretnu transakciu alebo sumar obchodu
  /// </summary>
  public class CardPaymentTransactionOrSummaryRecord
  {
    public string Terminal;
    public decimal Brutto;
    public decimal Provision;
    public decimal Netto;
    public decimal Cashback;
  }

  /// <summary>
  /// Metadata konkretnej transakcie
  /// </summary>
  public class CardPaymentTransactionRecord : CardPaymentTransactionOrSummaryRecord
  {
    public string AuthCode;
    public DateTime TimeStamp;
    public string Symbol;
    public string CardOrOrder;
  }

  /// <summary>
  /// Metadata konkretneho sumara obchodu
  /// </summary>
  public class CardPaymentSummaryRecord : CardPaymentTransactionOrSummaryRecord
  {
    public string ID;
    public string Assocciation;
  }

  /// <summary>
  /// Triedy pre logovaci subor aplikacie
  /// </summary>
  public class LogFile
  {

    // nazov suboru
    readonly string filename;
    // priznak, ze sa do logu zapisovalo
    internal bool changed;

    /// <summary>
    /// Vytvori logovaci subor
    /// </summary>
    /// <param name="LogFile">nazov suboru</param>
    /// <param name="args">argumenty (musia sa predat vsetky)</param>
    public LogFile(string LogFile, string[] args)
    {
      filename = LogFile;
      changed = false;

      // otvori log subor a pripise do neho hlasenie o starte
      string tstamp = DateTime.Now.ToString("[yyyy-MM-dd] [HH:mm:ss]");
      // The log is appended to, never truncated, and is created if missing. For example, args
      // "-batch" and "*.pos" are written as "-batch" "*.pos".
      File.AppendAllText(filename, tstamp + " program spusteny s parametrami \"" +
          string.Join("\" \"", args) + "\"" + Environment.NewLine);
    }

    /// <summary>
    /// zapise hlasenie do logovacieho suboru
    /// </summary>
    /// <param name="line">riadok textu na zapis</param>
    public void Write(string line)
    {
      changed = true;
      // Each call opens and closes the file. Lines are indented under the start stamp and carry no
      // timestamp of their own.
      File.AppendAllText(filename, "  " + line + Environment.NewLine);
    }

    /// <summary>
    /// Vracia true, ak sme do suboru zapisovali nejake hlasenie.
    /// </summary>
    public bool Changed { get { return changed; } }
  }
}
