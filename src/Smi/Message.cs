/*
 * Builds and parses telegrams made of a start byte, up to three command blocks chained by a follow
 * flag, and a trailing checksum. To send, set fields through StartByte and call AddBlock once per
 * command; GetBytes then appends the checksum. Received data goes through SetBytes, which clears
 * all blocks, walks the chain and keeps a copy of the raw bytes if the chain runs past the
 * buffer's end. Start and Block each pack a header byte into a BitVector32 whose sections overlap,
 * so a property write changes only its own bits. ToString renders a telegram as text, naming
 * commands by the start byte's read bit and manufacturers through an optional table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Threading;
using System.Collections.Specialized;

namespace EasyMonitor.Smi
{
	/* Kapselt die Sende- und Empfangstelegramme mit verschiedenen Kommandos
	 * */
	class Message
	{
		/// <summary>
		/// Several constants share a value because a command number is read by context: 1 is CMD_UP
		/// in a write block and CMD_SYN in a read block, and 0 is STOP, GR_KEY or DIAG_ALL
		/// depending on direction and parameter length.
		/// </summary>
		public const byte CMD_GR_KEY = 0; // Key an Antriebsgruppe senden
		// Die folgenden Defs sind auch CMD_GR_KEY
		public const byte CMD_STOP = 0;
		public const byte CMD_UP = 1;
		public const byte CMD_DOWN = 2;
		public const byte CMD_POS1 = 3;
		public const byte CMD_POS2 = 4;
		public const byte CMD_PERCENT_POS = 5;
		public const byte CMD_DIAG_ALL = 0;
		public const byte CMD_SYN = 1;
		/// <summary>
		/// These values stay below 32 because the command occupies only the low five bits of a
		/// block's header byte.
		/// </summary>
		public const byte CMD_ADDR = 28;
		public const byte CMD_ID = 29;
		public const byte CMD_PARAM_ADDR = 30;
		public const byte CMD_PARAM_VALUE = 31;

		private Start start = new Start();

		// Die folgenden Definitionen sollten der Dokumentation SMI.H entsprechen
		public const byte ANS_STX = 0xef;

		/// <summary>
		/// Fixed size of the blocks array; SetBytes, GetBytes, AddBlock and ToString all loop over
		/// exactly this many slots.
		/// </summary>
		public const int NUM_BLOCKS = 3;

		private DataTable tableManu;
		/// <summary>
		/// Set only when SetBytes ran past the end of its buffer; a non-null value is what Invalid
		/// reports, and it switches ToString to a hex dump.
		/// </summary>
		private byte[] nErrorData;

		private Block[] blocks = new Block[NUM_BLOCKS];

		/** Konstruktoren *********************************************************/

		public Message()
		{
			for (int i = 0; i < NUM_BLOCKS; ++i)
				blocks[i] = new Block();
		}

		/// <summary>
		/// The manufacturer table is read only by ToString, to replace an address with a name; the
		/// parameterless constructor leaves it null, so output falls back to "Manu n".
		/// </summary>
		public Message(DataTable tManu)
		{
			tableManu = tManu;
			for (int i = 0; i < NUM_BLOCKS; ++i)
				blocks[i] = new Message.Block();
		}

		/** Statische Funktionen **************************************************/

		// Prüfsumme testen
		public static bool TestCheckSum(byte[] buff)
		{
			return TestCheckSum(buff, buff.Length);
		}

		/// <summary>
		/// Adds the first nCount bytes with byte wraparound and accepts when the sum is zero modulo
		/// 256. A count larger than the buffer yields false, and a count of 0 yields true.
		/// </summary>
		public static bool TestCheckSum(byte[] buff, int nCount)
		{
			byte bChecksum = 0;
			if (nCount > buff.Length)
				return false;

			for (int i = 0; i < nCount; ++i)
				bChecksum += buff[i];
			return bChecksum == 0;
		}

		// Blöcke 0 bis NUM_BLOCKS - 1
		public Block this[int n]
		{
			// n must be 0 to NUM_BLOCKS - 1, or the array access throws; unused blocks are
			// returned as well, with Empty set.
			get
			{
				return blocks[n];
			}
		}

		/** Attribute *************************************************************/

		public Start StartByte
		{
			get
			{
				return start;
			}
		}

		/** Methoden **************************************************************/

		/* buff auswerten und enstprechende Member auslesen
		 * zurückgegeben wird die Anzahl der ausgewerteten Bytes.
		 * 
		 * Hat buff einen unkorrekten Inhalt, wird das Telegramm als fehlerhaft markiert.
		 * Falls buff mehr Bytes enhält, als für ein Telegramm notwendig sind, werden diese
		 * ignoriert.
		 */
		public int SetBytes(byte[] data)
		{
			// Emptying each block also zeroes its header byte, so follow flags left from a
			// previous telegram cannot extend the new chain.
			nErrorData = null;
			{
				for (int i = 0; i < NUM_BLOCKS; ++i)
				{
					blocks[i].Empty = true;
				}
			}

			start.Byte = 0;
			int nRead = 0;
			try
			{
				// An empty buffer gives a valid telegram with start byte 0 and no blocks.
				if (data.Length == 0)
					return 0;
				start.Byte = data[0];
				nRead = 1;

				nRead += blocks[0].SetData(data, nRead); // lies Block 0
				blocks[0].Empty = false;

				// The follow flag of each block decides whether the next one is read. Bytes after
				// the last block, such as a trailing checksum, are left unread and not counted.
				if (blocks[0].BlockFollows)
				{
					nRead += blocks[1].SetData(data, nRead);
					blocks[1].Empty = false;
					if (blocks[1].BlockFollows)
					{
						nRead += blocks[2].SetData(data, nRead);
						blocks[2].Empty = false;
					}
				}
			}
			catch (IndexOutOfRangeException)
			{
				// Reached when a block header lies beyond the buffer; a block with too few
				// parameter bytes is copied short without an exception. nRead keeps the count
				// before the failing block, and that block stays empty.
				nErrorData = new byte[data.Length];
				Array.Copy(data, nErrorData, data.Length);
			}
			return nRead;
		}

		public byte[] GetBytes()
		{
			List<byte> al = new List<byte>(20);
			al.Add(start.Byte);

			for (int i = 0; i < Message.NUM_BLOCKS; ++i)
			{
				if(!blocks[i].Empty)
					al.AddRange(blocks[i].Bytes);
			}

			// The last byte is the two's complement of the byte sum: for 21 01 the sum is 0x22 and
			// 256 - 0x22 = 0xDE, so 21 01 DE sums to 0x100, which TestCheckSum accepts as 0.
			byte bChecksum = 0;
			for (int i = 0; i < al.Count; ++i)
				bChecksum += al[i];
			bChecksum = (byte)(256 - bChecksum);
			al.Add(bChecksum);

			return al.ToArray();
		}

		/// <summary>
		/// Takes the first empty slot and sets the previous block's follow flag, so the chain
		/// GetBytes writes is read back in full by SetBytes. Returns null once all three blocks are
		/// used.
		/// </summary>
		public Block AddBlock(byte nCmd)
		{
			for (int i = 0; i < NUM_BLOCKS; ++i)
			{
				if (blocks[i].Empty)
				{
					blocks[i].Cmd = nCmd;
					blocks[i].Empty = false;
					if (i > 0)
						blocks[i - 1].BlockFollows = true;
					return blocks[i];
				}
			}
			return null;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(256);
			if (nErrorData == null)
			{
				// The read bit of the start byte selects read or write command names for every
				// block.
				sb.Append(StartByte.ToString(tableManu));
				for (int i = 0; i < NUM_BLOCKS; ++i)
				{
					if (!blocks[i].Empty)
						sb.Append(' ').Append(blocks[i].ToString(StartByte.Read));
				}
			}
			else
			{
				sb.Append("Fehlerhaftes Telegramm:");
				foreach (byte b in nErrorData)
				{
					sb.Append(' ').Append(b.ToString("X2", Thread.CurrentThread.CurrentUICulture));
				}
			}
			return sb.ToString();
		}

		/* Statische Methoden zur Stringformatierung der Slave-Antworten */
		public static bool IsACK(byte b)
		{
			// Checks bits 3 and 4 of an answer byte: both set means ACK, both clear means NACK,
			// and 0x08 or 0x10 alone is neither.
			return (b & 0x18) == 0x18;
		}
		public static bool IsNACK(byte b)
		{
			return (b & 0x18) == 0x00;
		}

		public bool Invalid
		{
			get
			{
				return nErrorData != null;
			}
		}
		/* Innere Klasse für ein Sende/Empfangstelegramm einheitlichen Aufbaus }****/
		internal class Block
		{
			private BitVector32 bvKennung = new BitVector32(0);
			/// <summary>
			/// Cmd (bits 0-4), the length code (bits 5-6) and the follow flag (from bit 7) overlap
			/// sKennung, which covers the whole header byte. For example, Cmd 31 with four data
			/// bytes and a following block gives 0x1F | 0x60 | 0x80 = 0xFF.
			/// </summary>
			private BitVector32.Section sKennung, sCmd, sLen, sBlockFollows;

			/// <summary>
			/// Parameter bytes, most significant first; only the first Length bytes are emitted by
			/// Bytes.
			/// </summary>
			private byte[] param = new byte[4];
			private bool bEmpty = true;

			/* Konstruktoren */
			public Block()
			{
				sKennung = BitVector32.CreateSection(0xff);
				sCmd = BitVector32.CreateSection(0x1f);
				sLen = BitVector32.CreateSection(0x3, sCmd);
				sBlockFollows = BitVector32.CreateSection(0x3, sLen);
			}

			/* Attribute */
			public byte[] Bytes
			{
				get
				{
					// Header byte followed by exactly Length parameter bytes, so the array holds
					// 1, 2, 3 or 5 bytes.
					byte[] bb = new byte[Length + 1];
					bb[0] = (byte)bvKennung[sKennung];
					Array.Copy(param, 0, bb, 1, Length);
					return bb;
				}
				set
				{
					bvKennung[sKennung] = value[0];
					Array.Copy(value, 1, param, 0, value.Length - 1);
				}
			}

			// Länge in Byte - zwei Bytes werden zu einem Wort-Parameter zusammengefasst
			// bei schreibendem Zugriff: ist Länge größer 2, wird 4 Bytes Datenbereich angelegt
			public byte Length
			{
				get
				{
					// The two-bit code 3 stands for four bytes, so a requested length of 3 is
					// widened to 4; lengths 0 to 2 are stored as given.
					if (bvKennung[sLen] > 2)
						return 4;
					else
						return (byte)bvKennung[sLen];
				}
				set
				{
					if (value > 2)
						bvKennung[sLen] = 3;
					else
						bvKennung[sLen] = value;
				}
			}

			public bool BlockFollows
			{
				get
				{
					return bvKennung[sBlockFollows] != 0;
				}
				set
				{
					// The setter writes only 0 or 1, which is bit 7 (0x80) of the header byte.
					if (value)
						bvKennung[sBlockFollows] = 1;
					else
						bvKennung[sBlockFollows] = 0;
				}
			}

			public byte Cmd
			{
				get
				{
					return (byte)bvKennung[sCmd];
				}
				set
				{
					bvKennung[sCmd] = value;
				}
			}

			private string ReadCmdToString()
			{
				switch (Cmd)
				{
					case CMD_GR_KEY:
						return "DIAG_ALL";
					case CMD_SYN:
						return "SYN";
					case CMD_POS1:
						return "POS1_R";
					case CMD_POS2:
						return "POS2_R";
					case CMD_ADDR:
						return "SLAVE_ADDR_R";
					case CMD_ID:
						if (Length == 0)
							return "ID_R";
						else
							return "KEY_ID_R";
					case CMD_PERCENT_POS:
						return "%POS_R";
					case CMD_PARAM_VALUE:
						return EasyMonitor.Properties.Resources.PAR_VALUE_R;
					default:
						return "READ_CMD " + Convert.ToString(Cmd, 16);
				}
			}

			public string ToString(bool bRead)
			{
				StringBuilder sb = new StringBuilder("[");
				bool bNumberSet = true; // wurde bereits der Befehl ausgewertet?
				{
					if (bRead) // Schreib- und Lesebefehle auswerten
					{
						sb.Append(ReadCmdToString());
					}
					else
					{
						switch (Cmd)
						{
							case CMD_GR_KEY:
								// A write group key with a two-byte parameter is shown as the
								// numbers of its set bits: 0x0005 gives GR_KEY (0,2), and the hex
								// value is suppressed. With any other length, command 0 is STOP.
								if (Length == 2)
								{
									bNumberSet = false;
									sb.Append("GR_KEY (");
									ushort usParam = ParamWord;
									{
										bool bFirst = true;
										for (byte i = 0; i < 16; ++i)
										{
											if ((usParam & (1 << i)) != 0)
											{
												if (!bFirst)
													sb.Append(",");
												else
													bFirst = false;
												sb.Append(i);
											}
										}
									}
									sb.Append(")");
								}
								else
								{
									sb.Append("STOP");
								}
								break;
							case CMD_UP:
								sb.Append(EasyMonitor.Properties.Resources.UP);
								break;
							case CMD_DOWN:
								sb.Append(EasyMonitor.Properties.Resources.DOWN);
								break;
							case CMD_POS1:
								sb.Append("POS1_W");
								break;
							case CMD_POS2:
								sb.Append("POS2_W");
								break;
							case CMD_PERCENT_POS:
								sb.Append("%POS_W");
								break;
							case CMD_ADDR:
								sb.Append("SLAVE_ADDR_W");
								break;
							case CMD_ID:
								sb.Append("KEY_ID_W");
								break;
							case CMD_PARAM_VALUE:
								sb.Append(EasyMonitor.Properties.Resources.PAR_VALUE_W);
								break;
							case CMD_PARAM_ADDR:
								sb.Append("PAR_ADR");
								break;
							default:
								sb.Append("WRITE CMD ").Append(Convert.ToString(Cmd, 16));
								break;
						}
					}
				}
				// Parameters are shown in lowercase hex, padded to two digits per byte: ParamWord
				// 0x0A0B with Length 2 gives (0a0b).
				if (Length > 0)
				{
					if (bNumberSet)
					{
						sb.Append(" (");
						switch (Length)
						{
							case 1:
								sb.Append(Convert.ToString(Param, 16).PadLeft(2, '0'));
								break;
							case 2:
								sb.Append(Convert.ToString(ParamWord, 16).PadLeft(4, '0'));
								break;
							case 4:
								sb.Append(Convert.ToString(ParamDWord, 16).PadLeft(8, '0'));
								break;
						}
						sb.Append(")");
					}
				}
				sb.Append("]");
				return sb.ToString();
			}

			public bool Empty
			{
				get
				{
					return bEmpty;
				}
				set
				{
					// Only a change from used to empty clears the header and parameters, and
					// clearing the header also drops the follow flag. Setting true on an already
					// empty block changes nothing.
					if (value && !bEmpty) // bei empty werden die Bits zurückgesetzt
					{
						bEmpty = true;
						bvKennung[sKennung] = 0;
						for (int i = 0; i < 4; ++i)
							param[i] = 0;
					}
					else
						bEmpty = value;
				}
			}

			/* b: einzulesende Bytes
			 * nStartIndex: Index für erstes Byte
			 * Rückgabe: Anzahl bearbeiteter Bytes */
			public int SetData(byte[] b, int nStartIndex)
			{
				// The header is read first because it sets Length, which decides how many
				// parameter bytes follow. If the buffer ends early, only the remaining bytes are
				// copied and the rest of param is left unchanged. A header index past the end
				// throws IndexOutOfRangeException, which SetBytes handles.
				bvKennung[sKennung] = b[nStartIndex++];
				byte nBytes = (byte)Math.Min(Length, b.Length - nStartIndex);
				Array.Copy(b, nStartIndex, param, 0, nBytes);
				return nBytes + 1;
			}
			
			public byte Param
			{
				get
				{
					return param[0];
				}
				set
				{
					// Also sets Length to 1 and zeroes the other bytes, so a later ParamWord or
					// ParamDWord read does not mix in old data.
					Length = 1;
					param[0] = value;
					// Unnötiges löschen
					param[1] = 0;
					param[2] = 0;
					param[3] = 0;
				}
			}

			public ushort ParamWord
			{
				get
				{
					// Big-endian: param[0] is the high byte, so the bytes 12 34 read as 0x1234;
					// the setter fills index 1 first from the low byte.
					return (ushort)(param[1] + (param[0] << 8));
				}
				set
				{
					Length = 2;
					for (int i = 1; i >= 0; --i)
					{
						param[i] = (byte)(value & 0x00ff);
						value >>= 8;
					}
					param[2] = 0;
					param[3] = 0;
				}
			}
			public uint ParamDWord
			{
				get
				{
					return (uint)(param[3] + (param[2] << 8) + (param[1] << 16) + (param[0] << 24));
				}
				set
				{
					// Fills param[3] down to param[0], so 0x12345678 is stored as 12 34 56 78, and
					// length code 3 marks four bytes.
					Length = 4;
					for (int i = 3; i >= 0; --i)
					{
						param[i] = (byte)(value & 0x000000ff);
						value >>= 8;
					}
				}
			}
		} // end class Block

		/* Innere Klasse Start enthält die Kennung für den Datenverkehr */
		internal class Start
		{
			private BitVector32 bvSMIStart = new BitVector32(0);
			private BitVector32.Section smiStart;
			private BitVector32.Section smiStart_Addr;
			private BitVector32.Section smiStart_SlaveAddr;
			private BitVector32.Section smiStart_Read;
			private BitVector32.Section smiStart_StdFormat; // Antwortformat

			public Start()
			{
				// Address in bits 0-3, slave flag in bit 4, read flag in bit 5 and format flag in
				// bit 6, all inside smiStart; Addr 5 with Read set gives 0x25. Bit 7 has no
				// property of its own.
				smiStart = BitVector32.CreateSection(0xff);
				smiStart_Addr = BitVector32.CreateSection(0xF);
				smiStart_SlaveAddr = BitVector32.CreateSection(0x1, smiStart_Addr);
				smiStart_Read = BitVector32.CreateSection(0x1, smiStart_SlaveAddr);
				smiStart_StdFormat = BitVector32.CreateSection(0x1, smiStart_Read);
			}

			public byte Addr
			{
				get
				{
					return (byte)bvSMIStart[smiStart_Addr];
				}
				set
				{
					bvSMIStart[smiStart_Addr] = value;
				}
			}

			public bool SlaveAddr
			{
				get
				{
					return bvSMIStart[smiStart_SlaveAddr] != 0;
				}
				set
				{
					bvSMIStart[smiStart_SlaveAddr] = Convert.ToByte(value);
				}
			}

			// Antworttelegramm anfordern?
			public bool Read
			{
				get
				{
					return bvSMIStart[smiStart_Read] != 0;
				}
				set
				{
					bvSMIStart[smiStart_Read] = Convert.ToByte(value);
				}
			}

			// Normale oder erweiterte Antwort?
			public bool StdFormat
			{
				get
				{
					return bvSMIStart[smiStart_StdFormat] != 0;
				}
				set
				{
					bvSMIStart[smiStart_StdFormat] = Convert.ToByte(value);
				}
			}

			public byte Byte
			{
				get
				{
					return (byte)bvSMIStart[smiStart];
				}
				set
				{
					bvSMIStart[smiStart] = value;
				}
			}

			public string ToString(DataTable tManu)
			{
				// The answer start byte 0xEF is shown as STX before its bits would be decoded as
				// address fields.
				if (this.Byte == Message.ANS_STX)
					return "STX";

				StringBuilder sb = new StringBuilder(256);
				if (SlaveAddr)
				{
					sb.Append("Slave ").Append(Addr.ToString(Thread.CurrentThread.CurrentUICulture));
				}
				else if (Addr == 0)
				{
					sb.Append(EasyMonitor.Properties.Resources.AllManu + " ");
				}
				else
				{
					// Looks up the address in the table's Manu column and uses the row's second
					// column as the name; no table or no match falls back to "Manu n".
					string strManu = null;
					if (tManu != null)
					{
						DataRow[] r = tManu.Select("Manu=" + Addr.ToString(Thread.CurrentThread.CurrentUICulture));
						if (r != null && r.Length > 0)
							strManu = r[0][1].ToString();
					}
					if (strManu != null)
					{
						sb.Append(strManu).Append(" ");
					}
					else
					{
						sb.Append("Manu ").Append(Addr.ToString(Thread.CurrentThread.CurrentUICulture));
					}
				}
				return sb.ToString();
			}
		} // End Class Start
	} // End Class Message
}
