using System.IO;
using System.Text;

namespace ITS.Internal
{
    /// <summary>
    /// Встроенные ресурсы сборки
    /// </summary>
    static class ResourceHelper
    {
        /// <summary>
        /// Текст ресурса (UTF-8) или null
        /// </summary>
        /// <param name="resName">Имя файла ресурса, например Curse.txt</param>
        public static string GetString(string resName)
        {
            using (Stream s = typeof(ResourceHelper).Assembly.GetManifestResourceStream("ITS.Internal." + resName))
            {
                if (s == null) return null;
                using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                    return r.ReadToEnd();
            }
        }
    }
}
