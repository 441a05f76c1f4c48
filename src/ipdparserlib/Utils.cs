/*
 * Shared byte-decoding helpers for the record classes: a millisecond timestamp converter, a
 * byte-to-character table applied in place, little-endian integer assembly, and two string
 * builders on top of the table. makeStringCropLast and makeString go through Gsm2Iso(byte[]),
 * which copies the bytes into a new char array and hands that copy to the ref overload, so the
 * caller's bytes stay unchanged. makeInt signals an unsupported length only by printing a message
 * and returning -1000, which a caller sees as an ordinary number unless it checks for it.
 */
using System;

namespace ipdparserlib
{
    public class Utils
    {
        /// <summary>
        /// Callers pass Int64 values, which convert implicitly to double and stay exact up to 2^53.
        /// For example, 86,400,000 adds exactly one day to the epoch. Values beyond DateTime's
        /// range make AddMilliseconds throw ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is milliseconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The epoch is built with DateTimeKind.Unspecified, which ToLocalTime treats as UTC.
            // The result is the UTC instant shifted into the machine's local time zone and marked
            // Local.
            dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        /// <summary>
        /// Each byte becomes the char with the same numeric code (0–255), and the conversion then
        /// runs on that new array. A null array throws NullReferenceException at data.Length.
        /// </summary>
        public static char[] Gsm2Iso(byte[] data)
        {
            char[] chars = new char[data.Length];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)data[i];
            }
            Gsm2Iso(ref chars);
            return chars;
        }
        
        /// <summary>
        /// Rewrites each element exactly once, because the else-if chain stops at the first match
        /// and a value produced by one branch is not tested again. For example, 0x00 becomes '@'
        /// (0x40) and stays '@', even though an input 0x40 becomes '¡'. Elements with no branch,
        /// such as 0x1b, 0x1e, 0x60 and 0x7f, pass through unchanged. Many branches write back the
        /// code they tested; they change nothing and only end the chain early.
        /// </summary>
        public static void Gsm2Iso(ref char[] data)
        {
            for (int i = 0; i < data.Length; i++)
                if (data[i] == 0x00)
                {
                    // Values below 0x20 are replaced with the characters listed in these branches
                    // instead of being kept as control codes, apart from 0x0a.
                    data[i] = '@';
                }
                else if (data[i] == 0x01)
                {
                    // 0x01 and 0xa3 both produce '£'.
                    data[i] = '£';
                }
                else if (data[i] == 0x02)
                {
                    data[i] = '$';
                }
                else if (data[i] == 0x03)
                {
                    data[i] = '\u00a5';
                }
                else if (data[i] == 0x04)
                {
                    data[i] = '\u00e8';
                }
                else if (data[i] == 0x05)
                {
                    data[i] = '\u00e9';
                }
                else if (data[i] == 0x06)
                {
                    data[i] = '\u00f9';
                }
                else if (data[i] == 0x07)
                {
                    data[i] = '\u00ec';
                }
                else if (data[i] == 0x08)
                {
                    data[i] = '\u00f2';
                }
                else if (data[i] == 0x09)
                {
                    data[i] = '\u00c7';
                }
                else if (data[i] == 0x0a) // special case - 0x0a = '\n'
                {
                    data[i] = '\n';
                }
                else if (data[i] == 0x0b)
                {
                    data[i] = '\u00d8';
                }
                else if (data[i] == 0x0c)
                {
                    data[i] = '\u00f8';
                }
                else if (data[i] == 0x0d)
                {
                    data[i] = '?';
                }
                else if (data[i] == 0x0e)
                {
                    data[i] = '\u00c5';
                }
                else if (data[i] == 0x0f)
                {
                    data[i] = '\u00e5';
                }
                else if (data[i] == 0x10)
                {
                    data[i] = '\u00c4';
                }
                else if (data[i] == 0x11)
                {
                    data[i] = '_';
                }
                else if (data[i] == 0x12)
                {
                    data[i] = '\u00c3';
                }
                else if (data[i] == 0x13)
                {
                    data[i] = '\u00c3';
                }
                else if (data[i] == 0x14)
                {
                    data[i] = '\u00cb';
                }
                else if (data[i] == 0x15)
                {
                    data[i] = '\u00d9';
                }
                else if (data[i] == 0x16)
                {
                    data[i] = '\u00d0';
                }
                else if (data[i] == 0x17)
                {
                    data[i] = '\u00d8';
                }
                else if (data[i] == 0x18)
                {
                    data[i] = '\u00d3';
                }
                else if (data[i] == 0x19)
                {
                    data[i] = '\u00c8';
                }
                else if (data[i] == 0x1a)
                {
                    data[i] = '\u00ce';
                }
                else if (data[i] == 0x1c)
                {
                    // 0x1b has no branch above and 0x1e none below, so both are left as control
                    // characters.
                    data[i] = '\u00c6';
                }
                else if (data[i] == 0x1d)
                {
                    data[i] = '\u00e6';
                }
                else if (data[i] == 0x1f)
                {
                    data[i] = '\u00c9';
                }
                else if (data[i] == 0x20)
                {
                    // From 0x20 to 0x3f each code keeps its ASCII character, except 0x24, which
                    // becomes '¤'. A '$' in the output comes only from 0x02.
                    data[i] = ' ';
                }
                else if (data[i] == 0x21)
                {
                    data[i] = '!';
                }
                else if (data[i] == 0x22)
                {
                    data[i] = '\"';
                }
                else if (data[i] == 0x23)
                {
                    data[i] = '#';
                }
                else if (data[i] == 0x24)
                {
                    data[i] = '\u00a4';
                }
                else if (data[i] == 0x25)
                {
                    data[i] = '%';
                }
                else if (data[i] == 0x26)
                {
                    data[i] = '&';
                }
                else if (data[i] == 0x27)
                {
                    data[i] = '\'';
                }
                else if (data[i] == 0x28)
                {
                    data[i] = '(';
                }
                else if (data[i] == 0x29)
                {
                    data[i] = ')';
                }
                else if (data[i] == 0x2a)
                {
                    data[i] = '*';
                }
                else if (data[i] == 0x2b)
                {
                    data[i] = '+';
                }
                else if (data[i] == 0x2c)
                {
                    data[i] = ',';
                }
                else if (data[i] == 0x2d)
                {
                    data[i] = '-';
                }
                else if (data[i] == 0x2e)
                {
                    data[i] = '.';
                }
                else if (data[i] == 0x2f)
                {
                    data[i] = '/';
                }
                else if (data[i] == 0x30)
                {
                    data[i] = '0';
                }
                else if (data[i] == 0x31)
                {
                    data[i] = '1';
                }
                else if (data[i] == 0x32)
                {
                    data[i] = '2';
                }
                else if (data[i] == 0x33)
                {
                    data[i] = '3';
                }
                else if (data[i] == 0x34)
                {
                    data[i] = '4';
                }
                else if (data[i] == 0x35)
                {
                    data[i] = '5';
                }
                else if (data[i] == 0x36)
                {
                    data[i] = '6';
                }
                else if (data[i] == 0x37)
                {
                    data[i] = '7';
                }
                else if (data[i] == 0x38)
                {
                    data[i] = '8';
                }
                else if (data[i] == 0x39)
                {
                    data[i] = '9';
                }
                else if (data[i] == 0x3a)
                {
                    data[i] = ':';
                }
                else if (data[i] == 0x3b)
                {
                    data[i] = ';';
                }
                else if (data[i] == 0x3c)
                {
                    data[i] = '<';
                }
                else if (data[i] == 0x3d)
                {
                    data[i] = '=';
                }
                else if (data[i] == 0x3e)
                {
                    data[i] = '>';
                }
                else if (data[i] == 0x3f)
                {
                    data[i] = '?';
                }
                else if (data[i] == 0x40)
                {
                    // 0x40 becomes '¡', so a literal '@' in the output can only come from input
                    // 0x00.
                    data[i] = '\u00a1';
                }
                else if (data[i] == 0x41)
                {
                    // 0x41–0x5a are the letters A–Z with their codes unchanged.
                    data[i] = 'A';
                }
                else if (data[i] == 0x42)
                {
                    data[i] = 'B';
                }
                else if (data[i] == 0x43)
                {
                    data[i] = 'C';
                }
                else if (data[i] == 0x44)
                {
                    data[i] = 'D';
                }
                else if (data[i] == 0x45)
                {
                    data[i] = 'E';
                }
                else if (data[i] == 0x46)
                {
                    data[i] = 'F';
                }
                else if (data[i] == 0x47)
                {
                    data[i] = 'G';
                }
                else if (data[i] == 0x48)
                {
                    data[i] = 'H';
                }
                else if (data[i] == 0x49)
                {
                    data[i] = 'I';
                }
                else if (data[i] == 0x4a)
                {
                    data[i] = 'J';
                }
                else if (data[i] == 0x4b)
                {
                    data[i] = 'K';
                }
                else if (data[i] == 0x4c)
                {
                    data[i] = 'L';
                }
                else if (data[i] == 0x4d)
                {
                    data[i] = 'M';
                }
                else if (data[i] == 0x4e)
                {
                    data[i] = 'N';
                }
                else if (data[i] == 0x4f)
                {
                    data[i] = 'O';
                }
                else if (data[i] == 0x50)
                {
                    data[i] = 'P';
                }
                else if (data[i] == 0x51)
                {
                    data[i] = 'Q';
                }
                else if (data[i] == 0x52)
                {
                    data[i] = 'R';
                }
                else if (data[i] == 0x53)
                {
                    data[i] = 'S';
                }
                else if (data[i] == 0x54)
                {
                    data[i] = 'T';
                }
                else if (data[i] == 0x55)
                {
                    data[i] = 'U';
                }
                else if (data[i] == 0x56)
                {
                    data[i] = 'V';
                }
                else if (data[i] == 0x57)
                {
                    data[i] = 'W';
                }
                else if (data[i] == 0x58)
                {
                    data[i] = 'X';
                }
                else if (data[i] == 0x59)
                {
                    data[i] = 'Y';
                }
                else if (data[i] == 0x5a)
                {
                    data[i] = 'Z';
                }
                else if (data[i] == 0x5b)
                {
                    // 0x5b–0x5e become accented capitals instead of the ASCII brackets, backslash
                    // and caret, so those four characters never appear in the output.
                    data[i] = '\u00c4';
                }
                else if (data[i] == 0x5c)
                {
                    data[i] = '\u00d6';
                }
                else if (data[i] == 0x5d)
                {
                    data[i] = '\u00d1';
                }
                else if (data[i] == 0x5e)
                {
                    data[i] = '\u00dc';
                }
                else if (data[i] == 0x5f)
                {
                    // 0x5f stays '_', the same character that 0x11 produces.
                    data[i] = '_';
                }
                else if (data[i] == 0x61)
                {
                    // 0x60 has no branch and passes through as '`'. The letters 0x61–0x7a keep
                    // their codes.
                    data[i] = 'a';
                }
                else if (data[i] == 0x62)
                {
                    data[i] = 'b';
                }
                else if (data[i] == 0x63)
                {
                    data[i] = 'c';
                }
                else if (data[i] == 0x64)
                {
                    data[i] = 'd';
                }
                else if (data[i] == 0x65)
                {
                    data[i] = 'e';
                }
                else if (data[i] == 0x66)
                {
                    data[i] = 'f';
                }
                else if (data[i] == 0x67)
                {
                    data[i] = 'g';
                }
                else if (data[i] == 0x68)
                {
                    data[i] = 'h';
                }
                else if (data[i] == 0x69)
                {
                    data[i] = 'i';
                }
                else if (data[i] == 0x6a)
                {
                    data[i] = 'j';
                }
                else if (data[i] == 0x6b)
                {
                    data[i] = 'k';
                }
                else if (data[i] == 0x6c)
                {
                    data[i] = 'l';
                }
                else if (data[i] == 0x6d)
                {
                    data[i] = 'm';
                }
                else if (data[i] == 0x6e)
                {
                    data[i] = 'n';
                }
                else if (data[i] == 0x6f)
                {
                    data[i] = 'o';
                }
                else if (data[i] == 0x70)
                {
                    data[i] = 'p';
                }
                else if (data[i] == 0x71)
                {
                    data[i] = 'q';
                }
                else if (data[i] == 0x72)
                {
                    data[i] = 'r';
                }
                else if (data[i] == 0x73)
                {
                    data[i] = 's';
                }
                else if (data[i] == 0x74)
                {
                    data[i] = 't';
                }
                else if (data[i] == 0x75)
                {
                    data[i] = 'u';
                }
                else if (data[i] == 0x76)
                {
                    data[i] = 'v';
                }
                else if (data[i] == 0x77)
                {
                    data[i] = 'w';
                }
                else if (data[i] == 0x78)
                {
                    data[i] = 'x';
                }
                else if (data[i] == 0x79)
                {
                    data[i] = 'y';
                }
                else if (data[i] == 0x7a)
                {
                    data[i] = 'z';
                }
                else if (data[i] == 0x7b)
                {
                    // 0x7b–0x7e become lowercase accented letters instead of the ASCII braces, bar
                    // and tilde; 0x7f has no branch.
                    data[i] = '\u00e4';
                }
                else if (data[i] == 0x7c)
                {
                    data[i] = '\u00f6';
                }
                else if (data[i] == 0x7d)
                {
                    data[i] = '\u00f1';
                }
                else if (data[i] == 0x7e)
                {
                    data[i] = '\u00fc';
                }
                else if (data[i] == 0xa3)
                {
                    // Above 0x7f only the codes listed from here on are touched. 0xa3, 0xa4, 0xa5
                    // and 0xa7 write back the characters they already are, so these branches
                    // change nothing.
                    data[i] = '£';
                }
                else if (data[i] == 0xa4)
                {
                    data[i] = '¤';
                }
                else if (data[i] == 0xa5)
                {
                    data[i] = '¥';
                }
                else if (data[i] == 0xa7)
                {
                    data[i] = '§';
                }
                else if (data[i] == 0x9b)
                {
                    // Codes 0x80–0x9f are C1 control characters when read as chars. The listed
                    // ones are moved to typographic characters, such as 0x9b to '›' and 0x97 to
                    // '—'.
                    data[i] = '›';
                }
                else if (data[i] == 0x86)
                {
                    data[i] = '†';
                }
                else if (data[i] == 0x97)
                {
                    data[i] = '—';
                }
                else if (data[i] == 0x95)
                {
                    data[i] = '•';
                }
                else if (data[i] == 0x91)
                {
                    data[i] = '‘';
                }
                else if (data[i] == 0x94)
                {
                    data[i] = '”';
                }
                else if (data[i] == 0xa1)
                {
                    // Unlike 0xa3–0xa7, 0xa1 is not left as itself but replaced with '΅'.
                    data[i] = '΅';
                }
                else if (data[i] == 0x80)
                {
                    data[i] = '€';
                }
            // Any other high code, such as 0xe9, leaves this method as it came in.
            return;
        }

        /// <summary>
        /// Assembles a little-endian integer with byte 0 least significant. For example, 01 02 00
        /// 00 gives 0x0201 = 513, and FF FF FF FF gives -1 because the top bit lands in the sign
        /// bit.
        /// </summary>
        public static int makeInt(byte[] data)
        {
            // Every length other than 4 or 8, an empty array included, returns this -1000.
            int value = -1000;
            if (data.Length == 4)
            {
                value = (int)data[0];
                value |= ((int)data[1]) << 8;
                value |= ((int)data[2]) << 16;
                // Byte 3 shifted by 24 fills the top bits, so a value of 0x80 or more there makes
                // the result negative.
                value |= ((int)data[3]) << 24;
            }
            else if (data.Length == 8)
            {
                // read as 64 bits; the int keeps the low 32, so a value that fits is exact
                long wide = (long)data[0];
                wide |= ((long)data[1]) << 8;
                wide |= ((long)data[2]) << 16;
                wide |= ((long)data[3]) << 24;
                wide |= ((long)data[4]) << 32;
                wide |= ((long)data[5]) << 40;
                wide |= ((long)data[6]) << 48;
                wide |= ((long)data[7]) << 56;
                // For example, 2C 01 followed by six zero bytes gives 300, while 00 00 00 00 01 00
                // 00 00 gives 0 because the only set byte is dropped.
                value = (int)wide;
            }
            else System.Console.WriteLine("Invalid Int found size: {0}", data.Length);

            return value;
        }

        /// <summary>
        /// Converts through Gsm2Iso and then drops the final character, whatever it is. For
        /// example, the bytes 0x41 0x42 0x00 become "AB@" after conversion, since 0x00 maps to '@',
        /// and then "AB".
        /// </summary>
        public static string makeStringCropLast(byte[] data)
        {
            String value = new String(Gsm2Iso(data));
            // An empty result would make Substring get a length of -1, so it returns "" instead.
            if(value.Length > 0)
                return value.Substring(0, value.Length - 1);
            return "";
        }
        
        /// <summary>
        /// Unlike makeStringCropLast, this keeps every converted character, so a trailing 0x00
        /// appears as '@'.
        /// </summary>
        public static string makeString(byte[] data)
        {
            return new String(Gsm2Iso(data));                
        }

    }
}
