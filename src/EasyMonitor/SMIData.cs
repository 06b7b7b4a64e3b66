/*
 * Typed DataSet with three tables: manufacturers, the parameters of each manufacturer, and the
 * motors found on the bus. Each table overrides GetRowType and NewRowFromBuilder so NewRow returns
 * its typed row, and its Add method fills ItemArray in column order and appends the row. The
 * tables share a Manu column but no DataRelation is declared, so rows of one manufacturer are
 * found by filter, as in Select("Manu=2"). Typed properties cast fields directly, so a DBNull
 * field throws when read.
 */
using System;
using System.Data;

namespace EasyMonitor
{
	/* Typisiertes DataSet der Hersteller, Motorparameter und gefundenen Slave-Adressen
	 * */
	public class SMIData : DataSet
	{
		private ManufacturersDataTable tableManufacturers;
		private ParamsDataTable tableParams;
		private AddrDataTable tableAddr;

		public SMIData()
		{
			DataSetName = "SMIData";
			tableManufacturers = new ManufacturersDataTable();
			tableParams = new ParamsDataTable();
			tableAddr = new AddrDataTable();
			Tables.Add(tableManufacturers);
			Tables.Add(tableParams);
			Tables.Add(tableAddr);
		}

		public ManufacturersDataTable Manufacturers
		{
			get { return tableManufacturers; }
		}

		public ParamsDataTable Params
		{
			get { return tableParams; }
		}

		public AddrDataTable Addr
		{
			get { return tableAddr; }
		}

		/* Hersteller: Nummer (1-15) und Name */
		public class ManufacturersDataTable : DataTable
		{
			public ManufacturersDataTable() : base("Manufacturers")
			{
				// Stored as byte; ControlManufacturer reads it with Convert.ToInt32 for the radio
				// button tags.
				Columns.Add("Manu", typeof(byte));
				Columns.Add("Name", typeof(string));
			}

			public ManufacturersRow AddManufacturersRow(byte manu, string name)
			{
				ManufacturersRow row = (ManufacturersRow)NewRow();
				// Values are matched to columns by position and must convert to each column's
				// type.
				row.ItemArray = new object[] { manu, name };
				Rows.Add(row);
				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(ManufacturersRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ManufacturersRow(builder);
			}
		}

		public class ManufacturersRow : DataRow
		{
			/// <summary>
			/// Has no typed accessors; fields are read by column name.
			/// </summary>
			internal ManufacturersRow(DataRowBuilder rb) : base(rb)
			{
			}
		}

		/* Parameter eines Herstellers, wie in CSV/Parameter*.csv deklariert */
		public class ParamsDataTable : DataTable
		{
			public ParamsDataTable() : base("Params")
			{
				Columns.Add("Manu", typeof(byte));
				Columns.Add("Adresse", typeof(uint));
				Columns.Add("Name", typeof(string));
				Columns.Add("Länge", typeof(byte));
				Columns.Add("MinWert", typeof(long));
				Columns.Add("MaxWert", typeof(long));
				// The only Params column with a typed setter, on ParamsRow.Wert.
				Columns.Add("Wert", typeof(long));
				Columns.Add("Sichtbar", typeof(bool));
				Columns.Add("ReadWrite", typeof(byte));
				Columns.Add("Zeile", typeof(int));
			}

			/// <summary>
			/// Gives the Wert column itself, for code that needs the DataColumn rather than a
			/// value.
			/// </summary>
			public DataColumn WertColumn
			{
				get { return Columns["Wert"]; }
			}

			public ParamsRow AddParamsRow(byte manu, uint adresse, string name, byte laenge, long minWert, long maxWert,
				long wert, bool sichtbar, byte readWrite, int zeile)
			{
				ParamsRow row = (ParamsRow)NewRow();
				// The order matches the ten columns added in the constructor.
				row.ItemArray = new object[] { manu, adresse, name, laenge, minWert, maxWert, wert, sichtbar, readWrite, zeile };
				Rows.Add(row);
				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(ParamsRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ParamsRow(builder);
			}
		}

		public class ParamsRow : DataRow
		{
			internal ParamsRow(DataRowBuilder rb) : base(rb)
			{
			}

			public uint Adresse
			{
				get { return (uint)this["Adresse"]; }
			}

			public string Name
			{
				get { return (string)this["Name"]; }
			}

			/// <summary>
			/// Byte column, so a parameter length is at most 255.
			/// </summary>
			public byte Länge
			{
				get { return (byte)this["Länge"]; }
			}

			public long MinWert
			{
				get { return (long)this["MinWert"]; }
			}

			public long MaxWert
			{
				get { return (long)this["MaxWert"]; }
			}

			public long Wert
			{
				get { return (long)this["Wert"]; }
				set { this["Wert"] = value; }
			}

			public bool Sichtbar
			{
				get { return (bool)this["Sichtbar"]; }
			}

			public byte ReadWrite
			{
				get { return (byte)this["ReadWrite"]; }
			}
		}

		/* Auf dem Bus gefundene Motoren */
		public class AddrDataTable : DataTable
		{
			public AddrDataTable() : base("Addr")
			{
				// uint; tests print it in lowercase hex, so 0x00012345 shows as "12345".
				Columns.Add("ID", typeof(uint));
				Columns.Add("Slave", typeof(byte));
				Columns.Add("Manu", typeof(byte));
				Columns.Add("Type", typeof(byte));
				Columns.Add("Comment", typeof(string));
			}

			public AddrRow AddAddrRow(uint id, byte slave, byte manu, byte type, string comment)
			{
				AddrRow row = (AddrRow)NewRow();
				// Same positional rule as the other tables: ID, Slave, Manu, Type, Comment.
				row.ItemArray = new object[] { id, slave, manu, type, comment };
				Rows.Add(row);
				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(AddrRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new AddrRow(builder);
			}
		}

		public class AddrRow : DataRow
		{
			internal AddrRow(DataRowBuilder rb) : base(rb)
			{
			}

			public uint ID
			{
				get { return (uint)this["ID"]; }
			}

			public byte Slave
			{
				get { return (byte)this["Slave"]; }
			}

			public byte Manu
			{
				get { return (byte)this["Manu"]; }
			}

			public byte Type
			{
				get { return (byte)this["Type"]; }
			}

			public string Comment
			{
				get { return (string)this["Comment"]; }
				// Comment is the only AddrRow field with a setter.
				set { this["Comment"] = value; }
			}
		}
	}
}
