/*
 * Typed DataSet with one Log table holding a row per exchange: its time, the raw message and
 * answer as text, and their decoded forms. The table overrides GetRowType and NewRowFromBuilder so
 * NewRow creates LogRow objects that AddLogRow can cast.
 */
using System;
using System.Data;

namespace EasyMonitor
{
	/* Typisiertes DataSet des Sniffers: ein Eintrag je Telegramm mit Antwort
	 * */
	public class DataSetSniffer : DataSet
	{
		private LogDataTable tableLog;

		public DataSetSniffer()
		{
			DataSetName = "DataSetSniffer";
			tableLog = new LogDataTable();
			Tables.Add(tableLog);
		}

		public LogDataTable Log
		{
			get { return tableLog; }
		}

		public class LogDataTable : DataTable
		{
			public LogDataTable() : base("Log")
			{
				Columns.Add("Time", typeof(DateTime));
				Columns.Add("RawMsg", typeof(string));
				Columns.Add("RawAnswer", typeof(string));
				Columns.Add("Message", typeof(string));
				Columns.Add("Answer", typeof(string));
			}

			public LogRow AddLogRow(DateTime time, string rawMsg, string rawAnswer, string message, string answer)
			{
				LogRow row = (LogRow)NewRow();
				// Values must follow the column order set in the constructor.
				row.ItemArray = new object[] { time, rawMsg, rawAnswer, message, answer };
				Rows.Add(row);
				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(LogRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new LogRow(builder);
			}
		}

		public class LogRow : DataRow
		{
			internal LogRow(DataRowBuilder rb) : base(rb)
			{
			}

			/// <summary>
			/// The string casts throw if a field holds DBNull.
			/// </summary>
			public string RawMsg
			{
				get { return (string)this["RawMsg"]; }
			}

			public string RawAnswer
			{
				get { return (string)this["RawAnswer"]; }
			}

			public string Message
			{
				get { return (string)this["Message"]; }
			}

			public string Answer
			{
				get { return (string)this["Answer"]; }
			}
		}
	}
}
