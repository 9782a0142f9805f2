/*
 * Reads a delimited text file one record at a time and maps each row's cells onto the header names
 * in Record. Open must run first: it picks UTF-8 or code page 1251 from the first 1000 bytes,
 * reads the header line, guesses the delimiter and the CsvType from it, and fills Fields. Each
 * ReadNext then parses one record, which may span several physical lines when a quoted cell holds
 * line breaks, and updates Line and Percent. For the OSM type, ReadNext also builds OsmAddress and
 * the coordinate strings. GetSpecValue and GetSpecValues read the current Record according to Typ,
 * and Dispose closes the reader.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Dratalix.Util;

namespace Dratalix.Address.Internal
{
    /// <summary>
    /// One instance holds one open reader; Record, Line and the Osm fields are overwritten by every
    /// ReadNext, so callers must copy any values they need to keep.
    /// </summary>
    internal class CsvWrapper : IDisposable
    {
        /// <summary>
        /// Header names in column order, filled by Open; index i names column i of every row.
        /// </summary>
        public List<string> Fields = new List<string>();

        /// <summary>
        /// Cells of the current record, keyed by header name; holds only non-empty cells, and for a
        /// repeated header name only the first column's value.
        /// </summary>
        public Dictionary<string, string> Record = new Dictionary<string, string>();

        /// <summary>
        /// Rough progress, about 0 to 100, computed after each ReadNext from the byte position of
        /// the underlying stream.
        /// </summary>
        public int Percent;

        /// <summary>
        /// Raw text of the current record; for a record spanning several lines, those lines joined
        /// with CRLF.
        /// </summary>
        public string Line;

        /// <summary>
        /// Stays Undefined unless one of Open's header checks recognises a known layout.
        /// </summary>
        public CsvType Typ;

        StreamReader m_Reader;

        /// <summary>
        /// The default ';' is kept when none of Open's delimiter checks match.
        /// </summary>
        char Delim = ';';

        /// <summary>
        /// Scratch buffer shared by GetSpecValue and the OSM branch of ReadNext; each clears it
        /// before use.
        /// </summary>
        StringBuilder m_Tmp = new StringBuilder();

        /// <summary>
        /// Set by ReadNext for OSM files only and reset to null at the start of each OSM record;
        /// stays null when the A_STRT or A_HSNMBR cell is absent.
        /// </summary>
        public string OsmAddress;

        /// <summary>
        /// Holds "Y X" taken from the X and Y cells, or else the mean point of a WKT polygon.
        /// </summary>
        public string OsmGps;

        /// <summary>
        /// Bounding box written as "minY-maxY minX-maxX"; filled only from a WKT polygon.
        /// </summary>
        public string OsmAGps;

        /// <summary>
        /// Returns null both for a column absent from the header and for a cell that is empty in
        /// the current row, because empty cells are never stored.
        /// </summary>
        public string GetVal(string field)
        {
            string res;
            if (Record.TryGetValue(field, out res)) 
                return res;
            else 
                return null;
        }

        /// <summary>
        /// Must be called once before ReadNext; it consumes the header line, so the first ReadNext
        /// returns the first data row.
        /// </summary>
        public void Open(string fname)
        {
            // The encoding check sees only these first 1000 bytes; any verdict other than UTF-8,
            // including null, falls back to code page 1251.
            byte[] indat = new byte[1000];
            FileStream tmp = new FileStream(fname, FileMode.Open, FileAccess.Read);
            tmp.Read(indat, 0, indat.Length);
            tmp.Close();
            int ind = 0;
            var ew = EncodingWrapper.CheckEncoding(indat, out ind);
            Encoding en = Encoding.GetEncoding(1251);
            if ((ew != null) && ew.StdTyp == Dratalix.Util.EncodingStandard.UTF_8)
                en = Encoding.UTF8;
            m_Reader = new StreamReader(fname, en);
            // The header line read here drives the checks below, which run in order so the first
            // match wins. Contains tests substrings, so a name such as A170 also matches A17.
            string first = m_Reader.ReadLine();

            // автоопределение
            if (first.IndexOf('\t') > 0 && first.Contains("A_HSNMBR") && first.Contains("A_PSTCD"))
            {
                Delim = '\t';
                Typ = CsvType.OSM;
            }
            else if (first.StartsWith("ID") && first.Contains("A2") && first.Contains("A3") && first.Contains("A9"))
            {
                Delim = ';';
                Typ = CsvType.A_one;
            }
            else if (first.StartsWith("ID") && (first.Contains("A17") || first.Contains("A18") || first.Contains("A16")))
            {
                Delim = ';';
                Typ = CsvType.A_one;
            }
            else if (first.StartsWith("ID") && (first.Contains("A117") || first.Contains("A15") || first.Contains("A209") || first.Contains("A211") || first.Contains("A87") || first.Contains("A100")))
            {
                Delim = ';';
                Typ = CsvType.A_one;
            }
            else if (first.StartsWith("ID") && (first.Contains("A79") || first.Contains("A94") || first.Contains("A98")))
            {
                // Reached only when no earlier check matched, so a header that also passes an
                // A_one test is typed A_one.
                Delim = ';';
                Typ = CsvType.A_multi;
            }
            else if (first.IndexOf(';') >= 0) Delim = ';';
            else if (first.IndexOf('|') >= 0) Delim = '|';
            else if (first.StartsWith(",0") || first.StartsWith("1,\"") || first.StartsWith("0,\"")) Delim = ',';
            else if (first.StartsWith("\"type\",") || first.StartsWith("\"address\",")) Delim = ',';
            else if (char.IsLetter(first[0]) && first[0] < 128 && first.IndexOf(',') > 0) Delim = ',';

            // Trimming before the split keeps surrounding whitespace out of the first and last
            // names.
            first = first.Trim();
            if (!string.IsNullOrEmpty(first))
            {
                string val;
                // Empty header cells are kept as empty names, so Fields[i] stays the name of
                // column i in each row.
                foreach (string f in first.Split(Delim))
                {
                    val = f;
                    if (!string.IsNullOrEmpty(val))
                    {
                        // A name wrapped in double quotes loses them and has doubled quotes
                        // unescaped, so "A""B" becomes A"B.
                        if (val[0] == '"' && val[val.Length - 1] == '"')
                            val = val.Substring(1, val.Length - 2).Replace("\"\"", "\"");
                    }
                    Fields.Add(val);
                }
            }
            // A header line ending with the delimiter gives no last column.
            if (Fields.Count > 0 && string.IsNullOrEmpty(Fields[Fields.Count - 1])) Fields.RemoveAt(Fields.Count - 1);
        }

        /// <summary>
        /// For A_multi files, returns the values of A79, A94 and A98 that are present, in that
        /// order, possibly as an empty list; for any other Typ it returns null.
        /// </summary>
        public List<string> GetSpecValues()
        {
            if (Typ == CsvType.A_multi)
            {
                List<string> vals = new List<string>();
                string vv;
                if (Record.TryGetValue("A79", out vv)) vals.Add(vv);
                if (Record.TryGetValue("A94", out vv)) vals.Add(vv);
                if (Record.TryGetValue("A98", out vv)) vals.Add(vv);
                return vals;
            }
            else
                return null;
        }

        /// <summary>
        /// Builds one text value from the current Record for A_one files. The first cell found in
        /// the order A117, A209, A211, A87, A100 is returned as is; A10 or A15 is returned as is
        /// only when longer than 15 characters. Otherwise the value is assembled from parts, each
        /// followed by ", ". Returns null for other types or when nothing remains after trimming.
        /// </summary>
        public string GetSpecValue()
        {
            if (Typ == CsvType.A_one)
            {
                string some;
                if (Record.TryGetValue("A117", out some)) return some;
                if (Record.TryGetValue("A209", out some)) return some;
                if (Record.TryGetValue("A211", out some)) return some;
                if (Record.TryGetValue("A87", out some)) return some;
                if (Record.TryGetValue("A100", out some)) return some;
                if (Record.TryGetValue("A10", out some) && some.Length > 15) return some;
                if (Record.TryGetValue("A15", out some) && some.Length > 15) return some;
                m_Tmp.Length = 0;
                if (Record.TryGetValue("A1", out some)) m_Tmp.AppendFormat("{0}, ", some);
                if (Record.TryGetValue("A11", out some)) m_Tmp.AppendFormat("{0}, ", some);
                // A2 is added only when its length is not 3 and it is empty or starts with a
                // character code of 128 or above; a value without a space gets the suffix "
                // РАЙОН", so an empty A2 becomes just that suffix.
                if (Record.TryGetValue("A2", out some) && some.Length != 3)
                {
                    if (some.Length <= 0 || some[0] >= 128)
                    {
                        if (some.IndexOf(' ') < 0)
                            some += " РАЙОН";
                        m_Tmp.AppendFormat("{0}, ", some);
                    }
                }
                if (Record.TryGetValue("A3", out some)) m_Tmp.AppendFormat("{0}, ", some);
                if (Record.TryGetValue("A6", out some)) m_Tmp.AppendFormat("{0}, ", some);
                if (Record.TryGetValue("A7", out some)) m_Tmp.AppendFormat("{0}, ", some);
                // A missing A8 still adds ", ", leaving an empty slot that trimming removes only
                // at the ends: A1 = X and A9 = Y with no A8 gives "X, , Y".
                if (Record.TryGetValue("A8", out some)) m_Tmp.AppendFormat("{0}, ", some);
                else m_Tmp.Append(", ");
                if (Record.TryGetValue("A9", out some)) m_Tmp.AppendFormat("{0}, ", some);
                // A10 is appended only once more than 10 characters have been collected.
                if (m_Tmp.Length > 10)
                {
                    if (Record.TryGetValue("A10", out some)) m_Tmp.AppendFormat("{0}, ", some);
                }
                // Fewer than 4 characters means almost nothing was found above (a lone ", " from a
                // missing A8 is 2), so A16, A19, A17 and A18 are used instead.
                if (m_Tmp.Length < 4)
                {
                    if (Record.TryGetValue("A16", out some)) m_Tmp.AppendFormat("{0}, ", some);
                    if (Record.TryGetValue("A19", out some)) m_Tmp.AppendFormat("{0}, ", some);
                    if (Record.TryGetValue("A17", out some))
                    {
                        if (some.IndexOf(' ') < 0)
                            some += " РАЙОН";
                        m_Tmp.AppendFormat("{0}, ", some);
                    }
                    if (Record.TryGetValue("A18", out some)) m_Tmp.AppendFormat("{0}, ", some);
                }
                // Strips leading and then trailing spaces and commas. The trailing loop stops at
                // index 1, but after the leading pass index 0 is neither character. With only A1 =
                // X, "X, , " trims to "X".
                while (m_Tmp.Length > 0)
                {
                    if (m_Tmp[0] != ' ' && m_Tmp[0] != ',')
                        break;
                    else
                        m_Tmp.Remove(0, 1);
                }
                for (int i = m_Tmp.Length - 1; i > 0; i--)
                {
                    if (m_Tmp[i] != ' ' && m_Tmp[i] != ',')
                        break;
                    else
                        m_Tmp.Length = i;
                }
                if (m_Tmp.Length == 0)
                    return null;
                return m_Tmp.ToString();
            }
            else
                return null;
        }

        /// <summary>
        /// Returns false only at end of file; otherwise clears Record and fills it from the next
        /// record. Outside quotes, cells split on Delim. A quote opens a quoted cell only when none
        /// of that cell's text has been collected yet. Inside quotes, a doubled quote yields one
        /// quote and a single quote closes the cell. With header X;Y;Z, the line a;"b;c";"d""e"
        /// gives X = a, Y = b;c and Z = d"e.
        /// </summary>
        public bool ReadNext()
        {
            string line = m_Reader.ReadLine();
            if (line == null)
                return false;
            Line = line;
            Record.Clear();
            StringBuilder tmp = new StringBuilder();
            bool inq = false;
            int i;
            int cur = 0;
            // When a line ends inside an open quote, the next physical line is read and joined
            // with CRLF into both the cell and Line. At most 100 lines form one record, and at end
            // of file the open cell is kept as read.
            for (int rec = 0; rec < 100; rec++)
            {
                for (i = 0; i < line.Length; i++)
                {
                    if (line[i] == Delim && !inq)
                    {
                        // Only non-empty cells are stored, cells beyond the header count are
                        // dropped, and a repeated header name keeps its first value; cur still
                        // advances so later cells stay aligned.
                        if (tmp.Length > 0 && cur < Fields.Count)
                        {
                            if (!Record.ContainsKey(Fields[cur]))
                                Record.Add(Fields[cur], tmp.ToString());
                        }
                        cur++;
                        tmp.Length = 0;
                        continue;
                    }
                    if (tmp.Length == 0 && line[i] == '"' && !inq)
                    {
                        inq = true;
                        continue;
                    }
                    if (line[i] == '"')
                    {
                        if (inq && i + 1 < line.Length && line[i + 1] == '"')
                        {
                            i++; tmp.Append('"');
                            continue;
                        }
                        if (inq)
                        {
                            inq = false;
                            continue;
                        }
                    }
                    tmp.Append(line[i]);
                }
                if (!inq) break;
                line = m_Reader.ReadLine();
                if (line == null) break;
                tmp.Append("\r\n");
                Line = string.Format("{0}\r\n{1}", Line, line);
            }
            // The last cell has no trailing delimiter, so it is stored here by the same rules;
            // with no header names, Line becomes the unquoted text of that last cell instead.
            if (tmp.Length > 0 && cur < Fields.Count)
            {
                if (!Record.ContainsKey(Fields[cur]))
                    Record.Add(Fields[cur], tmp.ToString());
            }
            else if (Fields.Count == 0 && tmp.Length > 0)
                Line = tmp.ToString();
            // Position is where the StreamReader's buffered reads have reached, so it can run
            // ahead of the parsed line. Above 100000 bytes the length is divided by 100 first:
            // position 125000 of 250000 gives 125000 / 2500 = 50.
            if (m_Reader.BaseStream.Length > 100000)
                Percent = (int)(m_Reader.BaseStream.Position / (m_Reader.BaseStream.Length / 100));
            else
                Percent = (int)((m_Reader.BaseStream.Position * 100) / m_Reader.BaseStream.Length);
            // OsmAddress is rebuilt as "postcode, city, street, house", omitting a missing
            // postcode or city.
            if (Typ == CsvType.OSM)
            {
                OsmAddress = null;
                OsmGps = null;
                OsmAGps = null;
                string pstcd = null;
                Record.TryGetValue("A_PSTCD", out pstcd);
                string city = null;
                Record.TryGetValue("ADDR_CITY", out city);
                string street;
                if (!Record.TryGetValue("A_STRT", out street))
                    return true;
                string hsnmbr;
                if (!Record.TryGetValue("A_HSNMBR", out hsnmbr))
                    return true;
                m_Tmp.Length = 0;
                if (pstcd != null)
                    m_Tmp.AppendFormat("{0}, ", pstcd);
                if (city != null)
                    m_Tmp.AppendFormat("{0}, ", city);
                m_Tmp.AppendFormat("{0}, {1}", street, hsnmbr);
                OsmAddress = m_Tmp.ToString();
                string x;
                string y;
                // With both X and Y cells, the point is written in the order Y then X as given;
                // otherwise it is derived from a WKT POLYGON.
                if (Record.TryGetValue("X", out x) && Record.TryGetValue("Y", out y))
                    OsmGps = string.Format("{0} {1}", y, x);
                else
                {
                    string wkt;
                    if (!Record.TryGetValue("WKT", out wkt))
                        return true;
                    if (!wkt.StartsWith("POLYGON"))
                        return true;
                    // Dropping the 7-character POLYGON keyword leaves ring text such as ((1 2, 3
                    // 4)). The scan below reads each digit run ending in a space as an x, and the
                    // digit run that follows as its y.
                    wkt = wkt.Substring(7).Trim();
                    double min_x = 1000000;
                    double min_y = 1000000;
                    double max_x = 0;
                    double max_y = 0;
                    double med_x = 0;
                    double med_y = 0;
                    int cou = 0;
                    int j = 0;
                    // Each pair updates the min, max and sum of x and y. For ((1 2, 3 4)) the
                    // means are x = 2 and y = 3, and the ranges are 2 to 4 for y and 1 to 3 for x.
                    for (; j < wkt.Length; j++)
                    {
                        if (char.IsDigit(wkt[j]))
                        {
                            int k = j;
                            for (k = j + 1; k < wkt.Length; k++)
                            {
                                if (!char.IsDigit(wkt[k]) && wkt[k] != '.')
                                    break;
                            }
                            // An x must be followed by a space, and a y by at least one more
                            // character such as ',' or ')'.
                            if (!(k < wkt.Length && wkt[k] == ' ')) break;
                            double d;
                            if (!MiscHelper.TryParseDouble(wkt.Substring(j, k - j), out d)) break;
                            j = k + 1;
                            if (d < min_x) min_x = d;
                            if (d > max_x) max_x = d;
                            med_x += d;
                            for (k = j + 1; k < wkt.Length; k++)
                            {
                                if (!char.IsDigit(wkt[k]) && wkt[k] != '.') break;
                            }
                            if (!(k < wkt.Length)) break;
                            double d2;
                            if (!MiscHelper.TryParseDouble(wkt.Substring(j, k - j), out d2))
                                break;
                            j = k;
                            if (d2 < min_y) min_y = d2;
                            if (d2 > max_y) max_y = d2;
                            med_y += d2;
                            cou++;
                        }
                    }
                    // j stops short of the end only after a break, so a partly parsed polygon
                    // yields no coordinates; cou of 0 means no pair was read.
                    if (j < wkt.Length)
                        return true;
                    if (cou < 1)
                        return true;
                    med_x /= cou;
                    med_y /= cou;
                    // Means are rounded to 5 decimals, while the bounding box is written
                    // unrounded.
                    OsmGps = string.Format("{0} {1}", MiscHelper.OutDouble(Math.Round(med_y, 5)), MiscHelper.OutDouble(Math.Round(med_x, 5)));
                    OsmAGps = string.Format("{0}-{1} {2}-{3}", MiscHelper.OutDouble(min_y), MiscHelper.OutDouble(max_y), MiscHelper.OutDouble(min_x), MiscHelper.OutDouble(max_x));
                }
            }
            return true;
        }
        /// <summary>
        /// Sets the reader to null, so a repeated Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Reader != null)
                m_Reader.Dispose();
            m_Reader = null;
        }

        /// <summary>
        /// Quotes a value for a ';'-separated file. Null or empty gives an empty string. A value
        /// containing a double quote has each quote doubled and is wrapped in quotes, so a"b
        /// becomes "a""b". A value with ';', CR or LF is only wrapped, and anything else is
        /// returned unchanged.
        /// </summary>
        public static string CorrectCsvValue(string txt)
        {
            if (string.IsNullOrEmpty(txt)) return "";
            if (txt.IndexOf('"') >= 0)
            {
                txt = txt.Replace("\"", "\"\"");
                return string.Format("\"{0}\"", txt);
            }
            if (txt.IndexOf(';') >= 0 || txt.IndexOf('\r') >= 0 || txt.IndexOf('\n') >= 0)
                return string.Format("\"{0}\"", txt);
            return txt;
        }
    }

    /// <summary>
    /// Layout detected from the header by Open; A_one and A_multi decide whether GetSpecValue or
    /// GetSpecValues returns a value for the current Record.
    /// </summary>
    internal enum CsvType
    {
        Undefined,

        OSM, 

        A_one,

        A_multi
    }
}
