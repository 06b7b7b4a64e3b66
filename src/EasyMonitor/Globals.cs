using System;
using System.Collections;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using EasyMonitor.Smi;
using System.Windows.Forms;

namespace EasyMonitor
{
	/* Globale Konstanten und Funktionen
	 * */
	static class Globals
	{
		public const byte PARAM_ACCESS_READ = 1;
		public const byte PARAM_ACCESS_WRITE = 2;

		/* CSV-Dateien sind zeilenweise angeordnet, die Zeilen enthalten mit ';'
		 * getrennt verschiedenen Felder, in denen bei Bedarf Anführungszeichen
		 * enthalten sein können. Die Funktion ignoriert aber einfach die Anführungs-
		 * zeilen und liefert pro Zeile einen ArrayList der Felder als Ergebnis.
		 * */
		public static ArrayList ReadCSV(string strFile)
		{
			ArrayList al = null;
			using (StreamReader sr = new StreamReader(strFile, Encoding.Default))
			{
				al = new ArrayList(15);
				string str;

				while ((str = sr.ReadLine()) != null)
				{
					// Quotes are not removed, so a ';' inside quotes still splits the field.
					string[] sa = str.Split(';');
					// leere Felder am Ende ignorieren, denn
					// Excel Dateien speichert: Feld1; Feld2; Feld3; ;;;;
					int n = sa.Length;
					// Trailing empty fields are dropped. A line that holds only separators, or
					// nothing at all, is not added.
					for (; n > 0 && sa[n - 1].Length == 0; --n) ;
					if (n > 0)
					{
						if (n < sa.Length)
						{
							string[] safd = new string[n];
							Array.Copy(sa, safd, n);
							sa = safd;
						}
						al.Add(sa);
					}
				}
			}
			return al;
		}

		/* Registry öffnen, strSubKey enthält Pfad und wird an
		 * HKCU\Software\easyMonitor angefügt */
		public static Microsoft.Win32.RegistryKey GetRegKey(string strSubKey)
		{
			string strKey = @"Software\easyMonitor";
			if (strSubKey.Length > 0)
				strKey = strKey + @"\" + strSubKey;

			// CreateSubKey opens the key and creates it when it is missing. The caller owns the
			// returned key and must dispose it.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strKey);
			return key;
		}

		private static string FillManuTable(string strPath, SMIData.ManufacturersDataTable m)
		{
			// A line without a manufacturer number is skipped. A file error ends loading and is
			// returned; rows added before it stay in the table.
			try
			{
				ArrayList al = ReadCSV(Path.Combine(strPath, "Hersteller.csv"));

				byte nManu;
				foreach (string[] sa in al)
				{
					if (sa.Length >= 2 && Byte.TryParse(sa[0], System.Globalization.NumberStyles.Integer, Thread.CurrentThread.CurrentUICulture, out nManu))
					{
						// Number 0 is skipped, because address 0 already stands for all
						// manufacturers.
						if (nManu != 0)
							m.AddManufacturersRow(nManu, sa[1]);
					}
				}
			}
			catch (Exception e)
			{
				return e.Message;
			}
			return null;
		}

		// Parst, erkennt as Hex
		public static uint ConvertHexDezUInt32(string strNum)
		{
			if (strNum.Length == 0) throw new FormatException();
			// A trailing 'h' marks hex. For example, "1Fh" gives 31.
			if (strNum[strNum.Length - 1] == 'h')
				return Convert.ToUInt32(strNum.TrimEnd('h'), 16);
			else
				return Convert.ToUInt32(strNum, 10);
		}

		public static long ConvertHexDezInt64(string strNum)
		{
			if (strNum.Length == 0) throw new FormatException();
			if (strNum[strNum.Length - 1] == 'h')
				return Convert.ToInt64(strNum.TrimEnd('h'), 16);
			else
				return Convert.ToInt64(strNum, 10);
		}

		public static string FillParamsTable(string strPath, SMIData.ParamsDataTable p, out byte nManu)
		{
			nManu = 0;
			try
			{
				ArrayList al = ReadCSV(strPath);
				return FillParamsTable(al, p, out nManu);
			}
			catch (Exception e) // Dateifehler etwa
			{
				return e.Message;
			}
		}
		public static string FillParamsTable(ArrayList al, SMIData.ParamsDataTable p, out byte nManu)
		{
			/* Die folgende Deklarationen müssen zu denen der Hardware passen */

			nManu = 0;
			string strReportHerst = "Zeile 1 der Datei muss den Hersteller enthalten (1-15))";
			// The first line must hold a single field: the manufacturer number, 1 to 15, in
			// decimal or with a trailing 'h'.
			if (((string[])(al[0])).Length != 1)
				return strReportHerst;
			try
			{
				nManu = (byte)ConvertHexDezUInt32(((string[])al[0])[0]);
			}
			catch (FormatException)
			{
				return strReportHerst;
			}
			if (nManu < 1 || nManu > 15)
				return strReportHerst;
			{
				// Rows of this manufacturer are removed first, so loading a second file for it
				// replaces the earlier parameters instead of merging them.
				DataRow[] res = p.Select("Manu=" + nManu);
				foreach (DataRow dr in res)
					p.Rows.Remove(dr);
			}

			for (int i = 1; i < al.Count; ++i)
			{
				string[] sa = (string[])(al[i]);
				// Lines with fewer than five fields are skipped, and so is any line that fails to
				// parse in the outer catch.
				if (sa.Length >= 5)
				{
					try
					{
						uint nOffset = 0;
						uint nLen = 1;
						uint nPage = 0;
						uint nIndex = 0;
						long nWert = -1;
						bool bWertWritable = true;
						byte bAccess = PARAM_ACCESS_READ | PARAM_ACCESS_WRITE;

						nOffset = ConvertHexDezUInt32(sa[0]);
						nLen = Convert.ToUInt32(sa[2], Thread.CurrentThread.CurrentUICulture);
						// Length 3 becomes 4 to match the block length codes, where code 3 means 4
						// bytes.
						if (nLen == 3) // auf 4 fortsetzen
							nLen = 4;
						nPage = ConvertHexDezUInt32(sa[3]);
						nIndex = ConvertHexDezUInt32(sa[4]);

						try // darf fehlen
						{
							if (sa.Length >= 7)
							{
								bWertWritable = Convert.ToByte(sa[6], Thread.CurrentThread.CurrentUICulture) != 0;
							}
						}
						catch (FormatException)
						{ }

						try // darf fehlen
						{
							if (sa.Length >= 8)
							{
								bAccess = Convert.ToByte(sa[7], Thread.CurrentThread.CurrentUICulture);
							}
						}
						catch (FormatException)
						{ }



						SMIData.ParamsRow newRow =
							p.AddParamsRow(nManu, nOffset, sa[1], (byte)nLen, nPage, nIndex,
							nWert, bWertWritable, bAccess, i + 1);

						if (sa.Length >= 6) // Wert optional.
						{
							// Wert ist in hexadezimal deklariert, falls letztes Zeichen 'h' ist
							if (sa[5].TrimEnd('h').Length > 0)
							{
								try
								{
									nWert = Globals.ConvertHexDezInt64(sa[5]);
									// A writable row is committed with the -1 default before the
									// value is set, so the given value shows as a change.
									if ((bAccess & Globals.PARAM_ACCESS_WRITE) != 0)
										newRow.AcceptChanges();
									newRow.Wert = nWert;
								}
								catch (FormatException)
								{ }
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}
			return null;
		}

		public static string FillDataSet(string strPath, SMIData ds, out string[] saParamFiles)
		{
			ds.Clear();
			string strManuError = Globals.FillManuTable(strPath, ds.Manufacturers);

			string[] strFiles = null;
			try
			{
				strFiles = Directory.GetFiles(Path.GetFullPath(strPath), "Parameter*.csv");
			}
			catch (DirectoryNotFoundException)
			{ strFiles = new string[0]; }
			catch (System.Security.SecurityException)
			{ strFiles = new string[0]; }

			// Indexed by manufacturer number, 1 to 15. A later file with the same number
			// overwrites the slot.
			saParamFiles = new string[16];
			string strMessage = strManuError == null ? "" : Environment.NewLine + strManuError;
			foreach (string s in strFiles)
			{
				byte nManu = 0;
				string err = Globals.FillParamsTable(s, ds.Params, out nManu);
				if (err == null)
				{
					saParamFiles[(int)nManu] = s;
				}
				else
					strMessage = strMessage + Environment.NewLine + s + "\t" + Environment.NewLine + err;
			}
			// Marks everything as loaded, so only later user edits count as changes.
			ds.AcceptChanges();
			return strMessage.Length > 0 ? strMessage : null;
		}
	}
}
