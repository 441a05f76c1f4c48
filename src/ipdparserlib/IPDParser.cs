/*
 * Reads a pager backup file into an InteractivePagerBackup by running a byte-level state machine
 * over the file stream. validate only compares the file's leading bytes with the ASCII header.
 * parse first reads the header, a line-end byte, a version byte, a database count and that many
 * length-prefixed database names. It then reads records until the file ends, each with a database
 * id, length, version, handle, unique id and typed fields. ReadWholeArray fills fixed-size buffers
 * for both methods, and parse prints any exception to the console instead of rethrowing, so it can
 * return a partly filled backup or null.
 */
using System;
using System.IO;
using System.Text;

namespace ipdparserlib
{
	internal class IPDParser
	{
		protected string m_fileName;
		/// <summary>
		/// The header's length sets how many bytes validate reads and how many bytes parse skips at
		/// the start of the file.
		/// </summary>
		protected static string m_header = "Inter@ctive Pager Backup/Restore File";
		
		/// <summary>
		/// Each state consumes a fixed number of bytes and then picks the next state.
		/// DATABASENAMELENGTH and DATABASENAME repeat once per name, DATABASEID through FIELDDATA
		/// repeat once per record, and FIELDLENGTH through FIELDDATA repeat once per field.
		/// </summary>
		protected enum ReadingState {HEADER, LINEFEED, VERSION, DATABASECOUNT, DATABASENAMESEPARATOR, DATABASENAMELENGTH, DATABASENAME, DATABASEID, RECORDLENGTH, RECORDDBEVERSION, DATABASERECORDHANDLE, RECORDUNIQUEID, FIELDLENGTH, FIELDTYPE, FIELDDATA};
		
		public IPDParser(string fileName)
		{
			m_fileName = fileName;
		}
		
		/// <summary>
		/// Returns true only when the file exists and begins with the header. A shorter file makes
		/// ReadWholeArray throw, and the catch prints the exception, so the result stays false.
		/// </summary>
		public static bool validate(string fileName) {
			bool l_return = false;
			
			if (File.Exists(fileName)) {
				try {

					using (FileStream fs = File.OpenRead(fileName)) {
						
						byte[] l_header = new byte[m_header.Length];
						
						ReadWholeArray(fs, l_header);
						
						string headerString = Encoding.ASCII.GetString(l_header);
						
						if (headerString.Equals(m_header)) {
							l_return = true;
						}
					}
				} catch (Exception except) {
					Console.WriteLine(except);
				}
			}
			
			return l_return;
		}
		
		public InteractivePagerBackup parse() {
			
			char 		l_eol				= '0';
			int			l_DBCount			= 0;
			int			l_DBNameLength		= 0;
			int			l_RecordLength		= 0;
			int			l_DataLength		= 0;
			int			l_DataType			= 0;
			int			l_DBId				= 0;
			int			l_UniqueId			= 0;
			int			l_DBVersion			= 0;
			int			l_DBRecordHandle	= 0;
			
			// Counts the bytes of the current record consumed after its four-byte length field,
			// for comparison with that length.
			int			l_read_length		= 0;

			InteractivePagerBackup l_IPBackup = null;
			Record l_currentRecord = null;

			try {
				using (FileStream fs = File.OpenRead(m_fileName)) {
					
					long l_file_length = fs.Length;
					
					ReadingState l_currentState = ReadingState.HEADER;
					
					// The loop stops once the stream reaches the end of the file, whatever state
					// it is in at that point.
					while (fs.Position < l_file_length) {
						
						switch (l_currentState) {
							case ReadingState.HEADER:
								// The header bytes are skipped here without being compared,
								// because only validate checks them.
								for (int i = 0 ; i < m_header.Length ; i++) {
									fs.ReadByte();								
								}
								
								l_currentState = ReadingState.LINEFEED;
								break;
								
							case ReadingState.LINEFEED:
								l_eol = (char) fs.ReadByte();
								l_currentState = ReadingState.VERSION;
								break;
								
							case ReadingState.VERSION:
								l_IPBackup = new InteractivePagerBackup(fs.ReadByte(), l_eol);
								l_currentState = ReadingState.DATABASECOUNT;
								break;
								
							case ReadingState.DATABASECOUNT:
								// Unlike the other integers, the count is big-endian: the bytes
								// 0x00 0x03 give 3.
								l_DBCount = (fs.ReadByte() << 8);
								l_DBCount = l_DBCount | fs.ReadByte();
								l_currentState = ReadingState.DATABASENAMESEPARATOR;
								break;
								
							case ReadingState.DATABASENAMESEPARATOR:
								fs.ReadByte(); // skipping
								l_currentState = ReadingState.DATABASENAMELENGTH;
								break;
								
							case ReadingState.DATABASENAMELENGTH:
								// The name length is little-endian and includes one trailing byte.
								// For example, the bytes 0x0D 0x00 give 13, so 12 name bytes are
								// read and then one more byte is skipped.
								l_DBNameLength = fs.ReadByte();
								l_DBNameLength = l_DBNameLength | (fs.ReadByte() << 8);
								l_currentState = ReadingState.DATABASENAME;
								break;
								
							case ReadingState.DATABASENAME:
								// A length of 0 makes the array size negative, and the resulting
								// exception ends parsing through the catch.
								byte[] l_data = new byte[l_DBNameLength - 1];
								
								ReadWholeArray(fs, l_data);
								
								string l_DBName = Encoding.ASCII.GetString(l_data);
								
								l_IPBackup.addDatabase(l_DBName);
								
								int l_dbid = l_IPBackup.databaseNames().Count;
								
								if (l_DBName.Equals("SMS Messages") || l_DBName.Equals("Phone Call Logs")) {
									Console.WriteLine("{0} {1}", l_DBName, l_dbid);
								}
								
								fs.ReadByte();
									
								// The loop compares the number of names added so far with the
								// count, so names keep being read until the two are equal.
								if (l_IPBackup.databaseNames().Count < l_DBCount) {
									
									l_currentState = ReadingState.DATABASENAMELENGTH;
									
								} else {
									
									l_currentState = ReadingState.DATABASEID;
									
								}
								
								break;
								
							case ReadingState.DATABASEID:
								l_DBId = fs.ReadByte();
								l_DBId = l_DBId | (fs.ReadByte() << 8);
								l_currentState = ReadingState.RECORDLENGTH;
								break;
								
							case ReadingState.RECORDLENGTH:
								// Resetting the counter means the version, handle, unique id and
								// all fields are measured against this four-byte little-endian
								// length.
								l_RecordLength = fs.ReadByte();
								l_RecordLength = l_RecordLength | (fs.ReadByte() << 8);
								l_RecordLength = l_RecordLength | (fs.ReadByte() << 16);
								l_RecordLength = l_RecordLength | (fs.ReadByte() << 24);
								
								l_read_length = 0;
								
								l_currentState = ReadingState.RECORDDBEVERSION;
								break;
								
							case ReadingState.RECORDDBEVERSION:
								// Each record has 7 header bytes (1 version, 2 handle, 4 unique
								// id), and each field then adds 3 bytes plus its data length.
								l_read_length++;
								
								l_DBVersion = fs.ReadByte();
								
								l_currentState = ReadingState.DATABASERECORDHANDLE;
								break;
								
							case ReadingState.DATABASERECORDHANDLE:
								l_DBRecordHandle = fs.ReadByte();
								l_DBRecordHandle = l_DBRecordHandle | (fs.ReadByte() << 8);
								l_read_length += 2;
								
								l_currentState = ReadingState.RECORDUNIQUEID;
								break;
								
							case ReadingState.RECORDUNIQUEID:
								l_UniqueId = fs.ReadByte();
								l_UniqueId = l_UniqueId | (fs.ReadByte() << 8);
								l_UniqueId = l_UniqueId | (fs.ReadByte() << 16);
								l_UniqueId = l_UniqueId | (fs.ReadByte() << 24);
								l_read_length += 4;
								
								l_currentRecord = l_IPBackup.createRecord(l_DBId, l_DBVersion, l_UniqueId, l_RecordLength);
								l_currentRecord.setRecordDBHandle(l_DBRecordHandle);
								
								l_currentState = ReadingState.FIELDLENGTH;
								break;
								
							case ReadingState.FIELDLENGTH:
								l_DataLength = fs.ReadByte();
								l_DataLength = l_DataLength | (fs.ReadByte() << 8);
								l_read_length += 2;
								
								l_currentState = ReadingState.FIELDTYPE;
								break;
								
							case ReadingState.FIELDTYPE:
								l_DataType = fs.ReadByte();
								l_read_length++;
								
								l_currentState = ReadingState.FIELDDATA;
								break;
								
							case ReadingState.FIELDDATA:
								
								byte[] l_Data = new byte[l_DataLength];
								
								ReadWholeArray(fs, l_Data);
								
								l_currentRecord.addField(l_DataType, l_Data);
								
								l_read_length += l_DataLength;
								
								// When the fields overrun the record length, the stream moves back
								// by the excess. For example, a length of 20 with 23 bytes read
								// moves the position back by 3 bytes, so the next record starts at
								// its declared offset.
								if (l_read_length > l_currentRecord.getLength()) {
									long l_position = fs.Position;

									fs.Position -= (l_read_length - l_currentRecord.getLength());
									
									Console.WriteLine("ooops! {0} {1} {2} {3}", l_read_length, l_currentRecord.getLength(), l_position, fs.Position);
								}
									
								// While fewer bytes than the record length have been read, another
								// field follows; otherwise the next record begins with a database
								// id.
								if(l_read_length < l_currentRecord.getLength()) {
									l_currentState = ReadingState.FIELDLENGTH;
								} else {
									l_currentState = ReadingState.DATABASEID;
									if (l_read_length != l_currentRecord.getLength()) {
										Console.WriteLine("{0} {1}", l_read_length, l_currentRecord.getLength());
									}
								}

								break;
								
							default:
								fs.ReadByte();
								break;
								
						}
					}
				}
			}
			catch(Exception exp) {
				Console.WriteLine(exp.ToString());
			}
			
			return l_IPBackup;
		}
		
		/// <summary>
		/// The method loops because Stream.Read may return fewer bytes than requested. A return of
		/// zero or less means the stream has ended, and an EndOfStreamException is thrown with the
		/// number of bytes still missing. An empty array returns at once.
		/// </summary>
		public static void ReadWholeArray(Stream stream, byte[] data)
		{
		    int offset = 0;
		    int remaining = data.Length;
		    while (remaining > 0)
		    {
		        int read = stream.Read(data, offset, remaining);
		        if (read <= 0)
		            throw new EndOfStreamException
		                (String.Format(">> End of stream reached with {0} bytes left to read", remaining));
		        remaining -= read;
		        offset += read;
		    }
		}
	}
}
