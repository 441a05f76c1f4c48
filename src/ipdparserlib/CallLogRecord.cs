/*
 * Turns the typed fields of one call-log record into named entries in the inherited attributes
 * dictionary, then reads them back through typed getters. A caller creates the record, feeds each
 * field through addField, and only afterwards calls the getters. getDate, getDuration and
 * getStatus throw KeyNotFoundException if their field never arrived, while getName and getNumber
 * fall back to an empty string. Repeated Number and Name fields are joined with ", ". A repeated
 * Status, Duration or Date field throws, because Dictionary.Add rejects a key already present.
 */
using System;
using System.Collections.Generic;

namespace ipdparserlib
{
    public class CallLogRecord : Record
    {
        protected DateTime date;
        /// <summary>
        /// addField maps field 0x02 values 0 to 3 onto these members one to one, in declaration
        /// order.
        /// </summary>
        public enum CallStatus { CallRecevied, CallMade, PlacedNotAnswered, MissedCall }
        
        public CallLogRecord(int dbID, int dbVersion, int uid, int recordLength) 
            : base(dbID, dbVersion, uid, recordLength)
        {
            // Record leaves attributes unset, so it must be created here before addField stores
            // anything.
            attributes = new Dictionary<String, Object>();
        }

        public override void addField(int type, byte[] data)
        {
            switch (type)
            {
                case 0x01: // id gets produced by our own database software, there is no need to capture it here
                    break;
                case 0x02: // call type {0 = call recevied | 1 = call made| 2 = call placed but not answered, 3 = call missed}
                    // makeInt returns -1000 for a field that is not 4 or 8 bytes long. That value,
                    // or any value outside 0 to 3, adds no Status at all, so getStatus would then
                    // throw.
                    if (Utils.makeInt(data) == 0)
                        attributes.Add("Status", CallStatus.CallRecevied);
                    else if (Utils.makeInt(data) == 1)
                        attributes.Add("Status", CallStatus.CallMade);
                    else if (Utils.makeInt(data) == 2)
                        attributes.Add("Status", CallStatus.PlacedNotAnswered);
                    else if (Utils.makeInt(data) == 3)
                        attributes.Add("Status", CallStatus.MissedCall);
                    break;
                case 0x03:
                    attributes.Add("Duration", Utils.makeInt(data));
                    break;
                case 0x04:
                    // Reads the first eight bytes little-endian, so the field must hold at least
                    // eight bytes. For example E8 03 followed by six zeros gives 1000, which Utils
                    // treats as milliseconds: one second past the epoch.
                    Int64 val = 0;
                    for (int i = 0; i < 8; i++)
                    {
                        val |= ((Int64)(data[i])) << (i * 8);

                    }
                    attributes.Add("Date", Utils.UnixTimeStampToDateTime(val));
                    break;
                case 0x05:
                case 0x06:
                case 0x07:
                case 0x08:
                case 0x09:
                case 0x0a:
                case 0x0b:
                    break;
                case 0x0c:
                    // The first number is stored with its last character cropped, and a later one
                    // is appended, so "555" then "777" yields "555, 777". If the stored value is
                    // empty, later numbers are dropped. The break inside leaves the switch.
                    if (attributes.ContainsKey("Number"))
                    {
                        String number = this.getNumber();
                        if (number.Length > 0)
                        {
                            attributes["Number"] = String.Format("{0}, {1}", number, Utils.makeStringCropLast(data));
                        }
                        break;
                    }
                    else
                        attributes.Add("Number", Utils.makeStringCropLast(data));
                    break;
                case 0x0d:
                case 0x0e:
                case 0x0f:
                case 0x10:
                case 0x11:
                case 0x12:
                case 0x13:
                case 0x14:
                case 0x15:
                case 0x16:
                case 0x17:
                case 0x18:
                case 0x19:
                case 0x1a:
                case 0x1b:
                case 0x1c:
                case 0x1d:
                case 0x1e:
                    break;
                case 0x1f:
                    // Follows the same join rule as field 0x0c: a later name is appended with ", "
                    // only after a non-empty first name.
                    if (attributes.ContainsKey("Name"))
                    {
                        String name = this.getName();
                        if (name.Length > 0)
                        {
                            attributes["Name"] = String.Format("{0}, {1}", name, Utils.makeStringCropLast(data));
                        }
                        break;
                    }
                    else
                        attributes.Add("Name", Utils.makeStringCropLast(data));
                    break;
                    
                // Any type not listed is ignored without error.
                default:
                    break;
            }
        }

        /// <summary>
        /// The casts in these getters unbox what addField stored, so each key must hold exactly
        /// that type.
        /// </summary>
        public DateTime getDate()
        {
            return (DateTime)this.attributes["Date"];
        }

        public String getName()
        {
            if (attributes.ContainsKey("Name"))
                return (String)this.attributes["Name"];
            else 
                return "";
        }

        public String getNumber()
        {
            if (attributes.ContainsKey("Number"))
                return (String)this.attributes["Number"];
            else
                return "";
        }

        public int getDuration()
        {
            return (int)this.attributes["Duration"];
        }

        public CallStatus getStatus()
        {
            return (CallStatus)this.attributes["Status"];
        }
    }
}
