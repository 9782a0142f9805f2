/*
 * Dumps tests as indented plain text. After a file is chosen, it walks either the current root
 * collection or all of them, and writes each test recursively: its string form, its text and its
 * expected lines. The result is saved as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Dratalix.Ner.Testing;

namespace Dratalix.Ner.Test.GUI
{
    /// <summary>
    /// Генерация документации по коллекциям тестов: тексты и ожидаемые сущности в текстовый файл
    /// </summary>
    public static class DocGenDialog
    {
        /// <summary>
        /// Выбрать файл и записать в него текущую коллекцию (или все, если текущей нет)
        /// </summary>
        public static void Run(List<RootTest> all, RootTest current)
        {
            using (SaveFileDialog dlg = new SaveFileDialog() { Title = "Файл документации", Filter = "TXT|*.txt", DefaultExt = "txt" })
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                StringBuilder res = new StringBuilder();
                // A null current selects every collection.
                foreach (RootTest rt in current == null ? all : new List<RootTest>() { current })
                    Write(res, rt, 0);
                File.WriteAllText(dlg.FileName, res.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// Indentation is four spaces per level, and text and expected lines add two more. An
        /// expected entry under a level-1 test is therefore written as six spaces, then "- ". Empty
        /// text is omitted, and every line ends with "\r\n".
        /// </summary>
        static void Write(StringBuilder res, Testing.Test t, int lev)
        {
            string ind = new string(' ', lev * 4);
            res.AppendFormat("{0}{1}\r\n", ind, t);
            if (!string.IsNullOrEmpty(t.Text))
                res.AppendFormat("{0}  Текст: {1}\r\n", ind, t.Text);
            foreach (string e in t.Expected)
                res.AppendFormat("{0}  - {1}\r\n", ind, e);
            foreach (Testing.Test ch in t.Children)
                Write(res, ch, lev + 1);
        }
    }
}
