/*
 * Collects database names in the order they are registered and uses them to pick a record class
 * when createRecord is called with a database index. Records from "SMS Messages" and "Phone Call
 * Logs" are also kept in lists that the getters return directly, so callers see later additions.
 * Any other database gets a DummyRecord that is returned but not kept. A database must be added
 * before its index is used, or the list lookup throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
namespace ipdparserlib
{
    class InteractivePagerBackup
    {
        protected char lineFeed;
        protected int version;
        protected List<String> databases; // just the db names
        protected List<SMSRecord> smsRecords;
        protected List<CallLogRecord> callRecords;
        public InteractivePagerBackup(int _version, char _lineFeed)
        {
            version = _version;
            lineFeed = _lineFeed;
            databases = new List<string>();
            smsRecords = new List<SMSRecord>();
            callRecords = new List<CallLogRecord>();

        }

        public void addDatabase(String _name)
        {
            databases.Add(_name);
        }

        public List<String> databaseNames()
        {
            return databases;
        }

        public List<SMSRecord> getSMS()
        {
            return smsRecords;
        }

        public List<CallLogRecord> getCallLogs()
        {
            return callRecords;
        }

        public Record createRecord(int dbIndex, int version, int uid, int length)
        {
            // The name match is exact and case-sensitive.
            if (databases[dbIndex].Equals("SMS Messages"))
            {
                SMSRecord t = new SMSRecord(dbIndex, version, uid, length);
                smsRecords.Add(t);
                return t;
            }
            else if (databases[dbIndex].Equals("Phone Call Logs"))
            {
                CallLogRecord t = new CallLogRecord(dbIndex, version, uid, length);
                callRecords.Add(t);
                return t;
            }
            else
                return new DummyRecord(dbIndex, version, uid, length);
        }
    }
}
