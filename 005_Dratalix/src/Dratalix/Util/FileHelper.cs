/*
 * Reads a whole file with a share mode that lets other processes keep it open for writing or
 * deletion, retrying after I/O or access errors.
 */
using System;
using System.IO;
using System.Threading;

namespace Dratalix.Util
{
    /// <summary>
    /// Работа с файлами
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Прочитать файл, даже открытый другим процессом; при ошибке ещё attempts попыток через 500 мс
        /// </summary>
        /// <returns>Содержимое или null</returns>
        public static byte[] LoadDataFromFile(string fileName, int attempts)
        {
            // Makes attempts + 1 tries in all, sleeping 500 ms between them, so attempts 0 means
            // one try; other exception types propagate.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        byte[] res = new byte[fs.Length];
                        int pos = 0;
                        // Loops because Read may return fewer bytes; if the file shrinks, the
                        // array keeps its opening length with zeros at the end.
                        while (pos < res.Length)
                        {
                            int n = fs.Read(res, pos, res.Length - pos);
                            if (n <= 0) break;
                            pos += n;
                        }
                        return res;
                    }
                }
                catch (IOException)
                {
                    if (i >= attempts) return null;
                }
                catch (UnauthorizedAccessException)
                {
                    if (i >= attempts) return null;
                }
                Thread.Sleep(500);
            }
        }
    }
}
