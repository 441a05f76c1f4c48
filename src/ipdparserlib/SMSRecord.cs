/*
 * Decodes the fields of one text-message record into both private fields and entries in the
 * attributes dictionary. Field 0x04 carries text converted through Utils.Gsm2Iso, field 0x02 a
 * filtered phone number, and field 0x01 two timestamps whose order depends on its first byte.
 * Three other types are only written to the console. Getters read the private fields, so before
 * the matching field arrives they return null strings, DateTime.MinValue or false.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ipdparserlib
{
    public class SMSRecord : Record
    {
        protected DateTime sent;
        protected DateTime received;
        protected bool was_sent;
        protected string number;
        protected string text;
        
        public SMSRecord(int dbID, int dbVersion, int uid, int recordLength)
            : base(dbID, dbVersion, uid, recordLength)
        {
            attributes = new Dictionary<String, Object>();
        }

        public override void addField(int type, byte[] data)
        {
            StringBuilder numberBuilder = null;
            switch (type)
            {
                case 0x04: // message text
                    
                        // Each byte is widened to the char with the same code before the in-place
                        // conversion. A second 0x04 field overwrites text and then throws on the
                        // duplicate "text" key.
                        char[] chars = new char[data.Length];
                        for (int i = 0; i < chars.Length; i++)
                        {
                            chars[i] = (char)data[i];
                        }
                        Utils.Gsm2Iso(ref chars);
                        // getText and the "text" attribute both hold the converted string.
                        String str = new String(chars);
                        text = str;
                        attributes.Add("text", str);
                  
                    break;
                case 0x02: // phone number
                
                    numberBuilder = new StringBuilder();
                    // Keeps letters, digits and the listed symbols and drops everything else.
                    // Char.IsLetterOrDigit also accepts Latin-1 letters such as 0xE9. For example,
                    // the bytes of "+1 (555)" followed by 0x00 give "+1 (555)".
                    foreach (byte b in data)
                    {
                        char t = (char)b;
                        if(Char.IsLetterOrDigit(t) || t == '#' || t == '*' || t == '(' || t == ')' || t == '.' || t == '-' || t == '+' || t == ' ')
                        {
                            numberBuilder.Append(t);
                        }
                    }
                    // The number field always holds the latest value, while the attribute joins
                    // them: "111" then "222" gives "111, 222". An empty first number keeps later
                    // ones out of the attribute only.
                    number = numberBuilder.ToString();
                    if (attributes.ContainsKey("number"))
                    {
                        String stored = (String)attributes["number"];
                        if(stored.Length == 0)
                            break;
                        attributes["number"] = String.Format("{0}, {1}", stored, number);
                    }
                    else
                        attributes.Add("number", number);
                    break;
                case 0x09:
                      // These three types only write their length and the array to the console;
                      // the record keeps nothing from them.
                      Console.WriteLine("9: {0} {1:x}", data.Length, data);
                    break;
                case 0x07:
                     Console.WriteLine("7: {0} {1:x}", data.Length, data);
                    break;
                case 0x0b:
                    
                    Console.WriteLine("11: {0} {1:x}", data.Length, data);
                    
                    break;
                case 0x01:

                    Int64 val1 = 0;
                    // Two little-endian 64-bit values sit at byte offsets 13–20 and 21–28, so the
                    // field needs at least 29 bytes.
                    for (int i = 13; i < 21; i++)
                    {
                        val1 |= ((Int64)(data[i])) << ((i - 13) * 8);
                    }

                    Int64 val2 = 0;
                    for (int i = 21; i < 29; i++)
                    {
                        val2 |= ((Int64)(data[i])) << ((i - 21) * 8);
                    }

                    // A first byte of 0 makes the first value the sent time and marks the message
                    // sent. Any other first byte swaps the two and marks it received.
                    if (data[0] == 0)
                    {
                        this.sent = Utils.UnixTimeStampToDateTime(val1);
                        this.received = Utils.UnixTimeStampToDateTime(val2);
                        this.was_sent = true;
                    }
                    else
                    {
                        this.sent = Utils.UnixTimeStampToDateTime(val2);
                        this.received = Utils.UnixTimeStampToDateTime(val1);
                        this.was_sent = false;
                    }
                    attributes.Add("sent", this.sent);
                    attributes.Add("received", this.received);
                    attributes.Add("sent?", this.was_sent);
                    break;

                case 0x03:
                case 0x05:
                case 0x06:
                case 0x08:
                case 0x0a:
                // Listed and unknown types alike are ignored.
                default:
                    return;
            }
        }

        public String getNumber()
        {
            return this.number;
        }

        public DateTime getReceived()
        {
            return received;
        }

        public DateTime getSent()
        {
            return this.sent;
        }

        public String getText()
        {
            return this.text;
        }

        /// <summary>
        /// Not an override of ToString. String concatenation renders a null number or text as
        /// empty.
        /// </summary>
        public String toString()
        {
            if (this.wasSent())
                return "To: " + this.getNumber() + " - " + this.getText();
            else
                return "From: " + this.getNumber() + " - " + this.getText();
        }

        public bool wasSent()
        {
            return this.was_sent;
        }
    }
}
