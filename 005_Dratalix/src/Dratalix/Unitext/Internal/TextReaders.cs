/*
 * Decodes text bytes and builds UnitextDocuments from plain text or CSV. Decode takes the encoding
 * and start offset from EncodingWrapper.CheckEncoding. CreateFromText turns lines into plaintext
 * fragments separated by newlines. CreateFromCsv guesses the delimiter from the first line, then
 * parses quoted and unquoted fields into a single table.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Dratalix.Util;

namespace Dratalix.Unitext.Internal
{
    /// <summary>
    /// Чтение плоского текста и CSV
    /// </summary>
    static class TextReaders
    {
        /// <summary>
        /// Декодировать байты текста с определением кодировки
        /// </summary>
        internal static string Decode(byte[] content)
        {
            int pos;
            // If no encoding is detected, the result is an empty string rather than null.
            EncodingWrapper enc = EncodingWrapper.CheckEncoding(content, out pos);
            return enc == null ? "" : enc.Decode(content, pos, -1);
        }

        /// <summary>
        /// Документ из текста: строки - фрагменты текста, разделённые переходами на новую строку
        /// </summary>
        internal static UnitextDocument CreateFromText(string text)
        {
            UnitextContainer cnt = new UnitextContainer();
            int i = 0;
            while (i < text.Length)
            {
                int j = text.IndexOf('\n', i);
                if (j < 0)
                    j = text.Length;
                // Splitting on '\n' and trimming a trailing '\r' handles both LF and CRLF line
                // ends.
                string line = text.Substring(i, j - i).TrimEnd('\r');
                // Empty lines add no fragment but still add their newline, so "a\n\nb" gives: a,
                // newline, newline, b.
                if (line.Length > 0)
                    cnt.Add(new UnitextPlaintext() { Text = line });
                // A newline is only added where a '\n' really existed, so an unterminated last
                // line ends without one.
                if (j < text.Length)
                    cnt.Add(new UnitextNewline());
                i = j + 1;
            }
            UnitextDocument doc = new UnitextDocument();
            doc.SetContent(cnt);
            return doc;
        }

        /// <summary>
        /// Документ из CSV: одна таблица, разделитель (';', табуляция, ',' или '|') определяется по первой строке
        /// </summary>
        internal static UnitextDocument CreateFromCsv(string text)
        {
            int eol = text.IndexOf('\n');
            string first = eol < 0 ? text : text.Substring(0, eol);
            char delim = ';';
            int max = 0;
            // The candidate with the most occurrences wins, and ties keep the earlier candidate
            // because of the strict comparison. Example: "a,b;c,d" picks ','. A first line with
            // none of them keeps ';'.
            foreach (char d in new char[] { ';', '\t', ',', '|' })
            {
                int cou = first.Split(d).Length - 1;
                if (cou > max)
                {
                    max = cou;
                    delim = d;
                }
            }
            UnitextTable tab = new UnitextTable();
            int row = 0, col = 0;
            StringBuilder val = new StringBuilder();
            bool quoted = false, wasQuoted = false;
            // The loop runs one position past the end and reads a synthetic '\n' there, so the
            // last field and row are flushed.
            for (int i = 0; i <= text.Length; i++)
            {
                char ch = i < text.Length ? text[i] : '\n';
                // Inside quotes, delimiters, newlines and '\r' are kept as text. A doubled quote
                // yields one quote character, and a single quote closes the quoted part.
                if (quoted)
                {
                    if (ch != '"')
                        val.Append(ch);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        val.Append(text[++i]);
                    else
                        quoted = false;
                    continue;
                }
                // A quote only opens quoting at the very start of a field and only once per field.
                // For example, ` "a"` keeps its quotes as literal text.
                if (ch == '"' && val.Length == 0 && !wasQuoted)
                {
                    quoted = wasQuoted = true;
                    continue;
                }
                if (ch == '\r')
                    continue;
                if (ch != delim && ch != '\n')
                {
                    val.Append(ch);
                    continue;
                }
                // Quoted values keep their spaces, while unquoted ones are trimmed.
                string v = wasQuoted ? val.ToString() : val.ToString().Trim();
                // Empty cells are skipped, but col still advances, so later cells keep their
                // column positions.
                if (v.Length > 0)
                    tab.AddCell(row, row, col, col, new UnitextPlaintext() { Text = v });
                val.Length = 0;
                wasQuoted = false;
                col++;
                if (ch == '\n')
                {
                    // A line holding a single empty field (a blank line) does not advance the row.
                    // Example: "a;b\n\nc;d" puts c and d in row 1.
                    if (col > 1 || tab.RowsCount > row)
                        row++;
                    col = 0;
                }
            }
            // This covers trailing rows that had several fields but no non-empty cell, such as
            // ";;", which advanced row without adding any cell.
            if (row > tab.RowsCount)
                tab.RowsCount = row;
            UnitextDocument doc = new UnitextDocument();
            UnitextContainer cnt = new UnitextContainer();
            cnt.Add(tab);
            doc.SetContent(cnt);
            return doc;
        }
    }
}
