/*
 * Catch-all record that keeps every field as a "type | text" string and never creates the
 * inherited attributes dictionary.
 */
using System;
using System.Collections.Generic;

namespace ipdparserlib
{
    public class DummyRecord : Record
    {
        List<String> fields = new List<String>();
        public DummyRecord(int dbID, int dbVersion, int uid, int recordLength)
            : base(dbID, dbVersion, uid, recordLength)
        { 
        
        }

        public override void addField(int type, byte[] data)
        {
            // Encoding.ASCII turns bytes above 0x7F into '?'.
            fields.Add(String.Format("{0} | {1}", type.ToString(), System.Text.Encoding.ASCII.GetString(data)));
        }
    }
}
