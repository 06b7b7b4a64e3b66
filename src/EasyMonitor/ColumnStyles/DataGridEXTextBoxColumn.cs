/*
 * Shows integer cells of a DataGrid as text in the base Base, left-padded with zeros, and parses
 * edited text back in that base. Per-row settings come from events that receive the
 * CurrencyManager and row index. GetColumnValueAtRow asks LengthData for the width, Edit and
 * Commit ask Access through IsEditable, and Commit asks MinMaxData for the range. A row whose bool
 * column named by ColumnNameVisible is false shows an empty cell that opens read-only.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EasyMonitor.ColumnStyles
{
	/* Spalten-Style für Zahlenwerte: Anzeige und Eingabe in der Basis Base mit Length Stellen,
	 * Wertebereich MinValue..MaxValue. Länge, Wertebereich und Zugriff können pro Zeile über die
	 * Events LengthData, MinMaxData und Access geliefert werden.
	 * */
	public class DataGridEXTextBoxColumn : DataGridTextBoxColumn
	{
		/// <summary>
		/// Passed to Convert.ToString and Convert.ToInt64, which accept only the bases 2, 8, 10 and
		/// 16.
		/// </summary>
		private int nBase = 10;
		private int nLength;
		private long nMinValue;
		/// <summary>
		/// With nMinValue 0 and this maximum, the default range admits every non-negative long;
		/// MinMaxData handlers can narrow it per row.
		/// </summary>
		private long nMaxValue = long.MaxValue;
		private string strColumnNameVisible = String.Empty;

		public event EventHandler<NumEventData> LengthData;
		public event EventHandler<MinMaxEventData> MinMaxData;
		public event EventHandler<NumEventData> Access;

		public int Base
		{
			get { return nBase; }
			set { nBase = value; }
		}

		// Anzahl der Stellen, mit führenden Nullen aufgefüllt
		public int Length
		{
			get { return nLength; }
			set { nLength = value; }
		}

		public long MinValue
		{
			get { return nMinValue; }
			set { nMinValue = value; }
		}

		public long MaxValue
		{
			get { return nMaxValue; }
			set { nMaxValue = value; }
		}

		// Name einer bool-Spalte der Zeile: ist sie false, bleibt die Zelle leer und gesperrt
		public string ColumnNameVisible
		{
			get { return strColumnNameVisible; }
			set { strColumnNameVisible = value; }
		}

		/// <summary>
		/// Reads the named column through its PropertyDescriptor and casts the result to bool, so
		/// that column has to hold a bool in each row.
		/// </summary>
		private bool IsVisible(CurrencyManager source, int rowNum)
		{
			if (String.IsNullOrEmpty(strColumnNameVisible))
			{
				return true;
			}
			PropertyDescriptor pd = source.GetItemProperties()[strColumnNameVisible];
			return (bool)pd.GetValue(source.List[rowNum]);
		}

		/// <summary>
		/// With an Access handler, Num starts as PARAM_ACCESS_WRITE and the row is writable only if
		/// the handlers leave that bit set; a handler setting Num to 0 locks the cell.
		/// </summary>
		private bool IsEditable(CurrencyManager source, int rowNum)
		{
			if (!IsVisible(source, rowNum))
			{
				return false;
			}
			if (Access != null)
			{
				NumEventData e = new NumEventData(source, rowNum, Globals.PARAM_ACCESS_WRITE);
				Access(this, e);
				return (e.Num & Globals.PARAM_ACCESS_WRITE) != 0;
			}
			return true;
		}

		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
			object value = base.GetColumnValueAtRow(source, rowNum);
			// -1 steht für "nie gelesen"
			if (value == null || value == DBNull.Value || Convert.ToInt64(value) == -1 || !IsVisible(source, rowNum))
			{
				return String.Empty;
			}
			// Num starts at nLength, so without a handler every row uses Length; for example value
			// 255 with Base 16 and width 4 gives "00ff".
			NumEventData e = new NumEventData(source, rowNum, nLength);
			if (LengthData != null)
			{
				LengthData(this, e);
			}
			return Convert.ToString(Convert.ToInt64(value), nBase).PadLeft(e.Num, '0');
		}

		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
		{
			base.Edit(source, rowNum, bounds, readOnly || !IsEditable(source, rowNum), displayText, cellIsVisible);
		}

		protected override bool Commit(CurrencyManager dataSource, int rowNum)
		{
			DataGridTextBox tb = (DataGridTextBox)TextBox;
			// Text equal to the displayed string, including the empty text of hidden or unread
			// cells, is not parsed; the edit just ends and true is returned.
			if (!tb.IsInEditOrNavigateMode && tb.Text != (string)GetColumnValueAtRow(dataSource, rowNum))
			{
				if (!IsEditable(dataSource, rowNum))
				{
					return false;
				}
				long value;
				try
				{
					value = Convert.ToInt64(tb.Text.Trim(), nBase);
				}
				catch (Exception ex)
				{
					// Bad digits, an unsupported base or too many digits return false and nothing
					// is stored; any other exception propagates.
					if (ex is FormatException || ex is ArgumentException || ex is OverflowException)
					{
						return false;
					}
					throw;
				}
				MinMaxEventData e = new MinMaxEventData(dataSource, rowNum, nMinValue, nMaxValue);
				if (MinMaxData != null)
				{
					MinMaxData(this, e);
				}
				// Both bounds are inclusive: with Min 0 and Max 255, hex input "100" is 256 and is
				// refused.
				if (value < e.Min || value > e.Max)
				{
					return false;
				}
				// The long is converted to the bound property's type, for example byte, before it
				// is written to the row.
				SetColumnValueAtRow(dataSource, rowNum, Convert.ChangeType(value, PropertyDescriptor.PropertyType));
			}
			EndEdit();
			return true;
		}

		/* Ereignisdaten: Zeile und eine Zahl (Länge oder Zugriff) */
		public class NumEventData : EventArgs
		{
			private CurrencyManager cm;
			private int nRow;
			private int nNum;

			public NumEventData(CurrencyManager cm, int row, int num)
			{
				this.cm = cm;
				nRow = row;
				nNum = num;
			}

			public CurrencyManager CM
			{
				get { return cm; }
			}

			public int Row
			{
				get { return nRow; }
			}

			public int Num
			{
				get { return nNum; }
				set { nNum = value; }
			}
		}

		/* Ereignisdaten: Zeile und Wertebereich */
		public class MinMaxEventData : EventArgs
		{
			private CurrencyManager cm;
			private int nRow;
			private long nMin;
			private long nMax;

			public MinMaxEventData(CurrencyManager cm, int row, long min, long max)
			{
				this.cm = cm;
				nRow = row;
				nMin = min;
				nMax = max;
			}

			public CurrencyManager CM
			{
				get { return cm; }
			}

			public int Row
			{
				get { return nRow; }
			}

			public long Min
			{
				get { return nMin; }
				set { nMin = value; }
			}

			public long Max
			{
				get { return nMax; }
				set { nMax = value; }
			}
		}
	}
}
