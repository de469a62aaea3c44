using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace FamiliesSync {
    /// <summary>
    /// ANSEL (ANSI Z39.47) with the GEDCOM additions, the CHAR ANSEL of GEDCOM files. Bytes below
    /// 0x80 are ASCII. A combining diacritic (0xE0-0xFE) comes before its base letter in ANSEL and
    /// after it in Unicode: decoded text is composed (é, not e and U+0301), and text is decomposed
    /// before it is encoded. Characters that ANSEL lacks are written as '?', and undefined bytes
    /// are read as U+FFFD.
    /// </summary>
    public class AnselEncoding : Encoding {
        /// <summary>
        /// Pairs of ANSEL byte and Unicode character, from the standard's character chart.
        /// </summary>
        private static readonly int[] table = {
            // Spacing graphic characters
            0xA1, 0x0141, 0xA2, 0x00D8, 0xA3, 0x0110, 0xA4, 0x00DE, 0xA5, 0x00C6, 0xA6, 0x0152, 0xA7, 0x02B9,
            0xA8, 0x00B7, 0xA9, 0x266D, 0xAA, 0x00AE, 0xAB, 0x00B1, 0xAC, 0x01A0, 0xAD, 0x01AF, 0xAE, 0x02BC,
            0xB0, 0x02BB, 0xB1, 0x0142, 0xB2, 0x00F8, 0xB3, 0x0111, 0xB4, 0x00FE, 0xB5, 0x00E6, 0xB6, 0x0153,
            0xB7, 0x02BA, 0xB8, 0x0131, 0xB9, 0x00A3, 0xBA, 0x00F0, 0xBC, 0x01A1, 0xBD, 0x01B0,
            0xC0, 0x00B0, 0xC1, 0x2113, 0xC2, 0x2117, 0xC3, 0x00A9, 0xC4, 0x266F, 0xC5, 0x00BF, 0xC6, 0x00A1,
            // GEDCOM additions: empty box, black box, midline e, midline o, es zet
            0xBE, 0x25A1, 0xBF, 0x25A0, 0xCD, 0x0065, 0xCE, 0x006F, 0xCF, 0x00DF,
            // Combining diacritics
            0xE0, 0x0309, 0xE1, 0x0300, 0xE2, 0x0301, 0xE3, 0x0302, 0xE4, 0x0303, 0xE5, 0x0304, 0xE6, 0x0306,
            0xE7, 0x0307, 0xE8, 0x0308, 0xE9, 0x030C, 0xEA, 0x030A, 0xEB, 0xFE20, 0xEC, 0xFE21, 0xED, 0x0315,
            0xEE, 0x030B, 0xEF, 0x0310, 0xF0, 0x0327, 0xF1, 0x0328, 0xF2, 0x0323, 0xF3, 0x0324, 0xF4, 0x0325,
            0xF5, 0x0333, 0xF6, 0x0332, 0xF7, 0x0326, 0xF8, 0x031C, 0xF9, 0x032E, 0xFA, 0xFE22, 0xFB, 0xFE23,
            0xFE, 0x0313,
            // GEDCOM addition: slash through the letter
            0xFC, 0x0338
        };

        /// <summary>
        /// Characters of the bytes 0x80-0xFF.
        /// </summary>
        private static readonly char[] toUnicode = new char[128];

        private static readonly Dictionary<char, byte> toAnsel = new Dictionary<char, byte>();

        static AnselEncoding() {
            for (int i = 0; i < toUnicode.Length; i++) {
                toUnicode[i] = '\uFFFD';
            }
            for (int i = 0; i < table.Length; i += 2) {
                toUnicode[table[i] - 0x80] = (char)table[i + 1];
                // Midline e and o are read as e and o, but e and o are written as ASCII.
                if (table[i + 1] >= 0x80) {
                    toAnsel[(char)table[i + 1]] = (byte)table[i];
                }
            }
        }

        public override int GetByteCount(char[] chars, int index, int count) {
            string held = "";
            return Encode(chars, index, count, ref held, true).Count;
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) {
            string held = "";
            List<byte> encoded = Encode(chars, charIndex, charCount, ref held, true);
            encoded.CopyTo(bytes, byteIndex);
            return encoded.Count;
        }

        public override int GetCharCount(byte[] bytes, int index, int count) {
            string pending = "";
            return Decode(bytes, index, count, ref pending, true).Length;
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) {
            string pending = "";
            string text = Decode(bytes, byteIndex, byteCount, ref pending, true);
            text.CopyTo(0, chars, charIndex, text.Length);
            return text.Length;
        }

        /// <summary>
        /// A character decomposes into at most four, and an encoder may hold back as many
        /// characters as it was given before.
        /// </summary>
        public override int GetMaxByteCount(int charCount) {
            return (2 * charCount + 1) * 4;
        }

        /// <summary>
        /// A decoder may hold back as many diacritics as it was given bytes before.
        /// </summary>
        public override int GetMaxCharCount(int byteCount) {
            return 2 * byteCount + 1;
        }

        /// <summary>
        /// A decoder that keeps diacritics at the end of one call for the letter in the next,
        /// as StreamReader reads a file in pieces.
        /// </summary>
        public override Decoder GetDecoder() {
            return new AnselDecoder();
        }

        /// <summary>
        /// An encoder that keeps the last letter of one call back for the diacritics that may
        /// follow it in the next, until it is flushed.
        /// </summary>
        public override Encoder GetEncoder() {
            return new AnselEncoder();
        }

        /// <summary>
        /// Decodes the bytes after the diacritics pending from before. Diacritics at the end stay
        /// pending unless flush.
        /// </summary>
        private static string Decode(byte[] bytes, int index, int count, ref string pending, bool flush) {
            StringBuilder text = new StringBuilder(count);
            string marks = pending;
            for (int i = index; i < index + count; i++) {
                char c = bytes[i] < 0x80 ? (char)bytes[i] : toUnicode[bytes[i] - 0x80];
                if (bytes[i] >= 0xE0 && c != '\uFFFD') {
                    marks += c;
                } else if (marks.Length == 0) {
                    text.Append(c);
                } else {
                    text.Append((c + marks).Normalize(NormalizationForm.FormC));
                    marks = "";
                }
            }
            if (flush) {
                text.Append(marks);
                marks = "";
            }
            pending = marks;
            return text.ToString();
        }

        /// <summary>
        /// Encodes the characters held from before and the given ones. Unless flush, the last
        /// letter and its diacritics are held back.
        /// </summary>
        private static List<byte> Encode(char[] chars, int index, int count, ref string held, bool flush) {
            string text = held + new string(chars, index, count);
            held = "";
            if (!flush) {
                int last = text.Length - 1;
                while (last > 0 && IsMark(text[last])) {
                    last--;
                }
                last = Math.Max(last, 0);
                held = text.Substring(last);
                text = text.Substring(0, last);
            }
            text = text.Normalize(NormalizationForm.FormD);
            List<byte> bytes = new List<byte>(text.Length);
            for (int i = 0; i < text.Length;) {
                string letter = text[i++].ToString();
                int start = i;
                while (i < text.Length && IsMark(text[i])) {
                    i++;
                }
                string marks = text.Substring(start, i - start);
                // ANSEL has letters of its own for some letter and diacritic pairs, such as o with
                // horn (ơ).
                while (marks.Length > 0) {
                    string composed = (letter + marks[0]).Normalize(NormalizationForm.FormC);
                    if (composed.Length != 1 || !toAnsel.ContainsKey(composed[0])) {
                        break;
                    }
                    letter = composed;
                    marks = marks.Substring(1);
                }
                foreach (char c in marks + letter) {
                    byte b;
                    bytes.Add(c < 0x80 ? (byte)c : toAnsel.TryGetValue(c, out b) ? b : (byte)'?');
                }
            }
            return bytes;
        }

        private static bool IsMark(char c) {
            return CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark;
        }

        private class AnselDecoder : Decoder {
            private string pending = "";

            public override int GetCharCount(byte[] bytes, int index, int count) {
                string marks = pending;
                return Decode(bytes, index, count, ref marks, false).Length;
            }

            public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) {
                string text = Decode(bytes, byteIndex, byteCount, ref pending, false);
                text.CopyTo(0, chars, charIndex, text.Length);
                return text.Length;
            }
        }

        private class AnselEncoder : Encoder {
            private string held = "";

            public override int GetByteCount(char[] chars, int index, int count, bool flush) {
                string letter = held;
                return Encode(chars, index, count, ref letter, flush).Count;
            }

            public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex, bool flush) {
                List<byte> encoded = Encode(chars, charIndex, charCount, ref held, flush);
                encoded.CopyTo(bytes, byteIndex);
                return encoded.Count;
            }
        }
    }
}
