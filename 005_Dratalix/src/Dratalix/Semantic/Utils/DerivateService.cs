// Plain stand-in of the derivates dictionary (the SDK's language data is not part of the project):
// it keeps the groups of related words that a loaded dictionary holds, one group a line.
using System;
using System.Collections.Generic;
using System.Text;

namespace Dratalix.Semantic.Utils
{
    /// <summary>
    /// Словарь дериватов (групп однокоренных слов)
    /// </summary>
    public static class DerivateService
    {
        static List<string[]> m_GroupsRu = new List<string[]>();

        /// <summary>
        /// Загрузить словарь для русского языка (UTF-8, строка - слова группы через ';')
        /// </summary>
        public static void LoadDictionaryRu(byte[] dat)
        {
            List<string[]> groups = new List<string[]>();
            foreach (string line in Encoding.UTF8.GetString(dat).Split('\n'))
            {
                string[] words = line.Trim().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                    groups.Add(words);
            }
            m_GroupsRu = groups;
        }
    }
}
