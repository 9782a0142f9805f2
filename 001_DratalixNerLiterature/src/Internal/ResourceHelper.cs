using System;
using System.IO;
using System.Reflection;

namespace Dratalix.Ner.Booklink.Internal
{
    /// <summary>
    /// Ресурсы сборки (картинки)
    /// </summary>
    static class ResourceHelper
    {
        /// <summary>
        /// Содержимое встроенного ресурса по имени файла (null, если его нет)
        /// </summary>
        public static byte[] GetBytes(string resourceName)
        {
            using (Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (st == null)
                    return null;
                byte[] res = new byte[st.Length];
                st.Read(res, 0, res.Length);
                return res;
            }
        }
    }
}
