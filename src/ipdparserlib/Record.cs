/*
 * Abstract base holding the header values of one record (database index, version, unique id,
 * length and a separately set handle), plus the attributes dictionary that subclasses create and
 * fill from addField.
 */
using System;
using System.Collections.Generic;

namespace ipdparserlib
{
    public abstract class Record
    {
        protected int databaseID;
        protected int databaseVersion;
        protected int uniqueID;
        protected int length;
        /// <summary>
        /// Stays 0 until setRecordDBHandle is called; the constructor does not set it.
        /// </summary>
        protected int recordDBHandle;
        protected Dictionary<String, Object> attributes;

        /// <summary>
        /// Each subclass decodes one field per call: type is the field's numeric tag and data its
        /// raw bytes.
        /// </summary>
        public abstract void addField(int type, byte[] data);

        public Record(int dbID, int dbVersion, int uid, int recordLength)
        {
            this.databaseID = dbID;
            this.databaseVersion = dbVersion;
            this.uniqueID = uid;
            this.length = recordLength;
        }

        public int getDatabaseID()
        {
            return this.databaseID;
        }

        public int getDatabaseVersion()
        {
            return this.databaseVersion;
        }

        public int getLength()
        {
            return this.length;
        }

        public int getRecordDBHandle()
        {
            return this.recordDBHandle;
        }

        public int getUID()
        {
            return this.uniqueID;
        }

        /// <summary>
        /// A plain method, not an override of GetHashCode, so dictionaries and sets do not use it.
        /// </summary>
        public int hashCode()
        {
            return this.uniqueID;
        }

        public void setRecordDBHandle(int recordDBHandle)
        {
            this.recordDBHandle = recordDBHandle;
        }
    }
}
