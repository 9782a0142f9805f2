using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Dratalix.Util;
using EP.Repository;

using ITS.Load;
using ITS.Repository;

namespace ITS
{
    /// <summary>
    /// Сервис для обработки звонков
    /// </summary>
    public class CallService
    {
        LocalRepository m_Index;

        LoadConfig m_Config;

        public void Dispose()
        {
        }

        public void Initialize(LocalRepository repository, LoadConfig config)
        {
            this.m_Index = repository;
            this.m_Config = config;
        }

        /// <summary>
        /// Загрузить один звонок
        /// </summary>
        /// <param name="call"></param>
        /// <param name="percent"></param>
        /// <returns></returns>
        public bool LoadCall(CallLoad call, string percent = null)
        {
            // The whole load runs under the service lock, so single calls and CDR files never
            // interleave their writes.
            lock (this)
            {
                return _loadCall(call, percent);
            }
        }


        /// <summary>
        /// Загрузить CDR-файл
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public bool LoadCdrFile(string fileName, byte[] content)
        {
            lock (this)
            {
                // A null result means the file was missing, unreadable, had no usable header or
                // gave no calls; nothing is written then.
                List<CallLoad> rt = CDRHelper.Load(fileName, content);
                if (rt == null)
                    return false;

                ConsoleHelper.Write("\r\nCdrFile {0}: {1} calls ... ", Path.GetFileName(fileName), rt.Count);

                for (int i = 0; i < rt.Count; i++)
                {
                    // Progress is the share of calls already handled, e.g. call 5 of 20 prints
                    // "25%"; a rejected call does not stop the file.
                    _loadCall(rt[i], string.Format("{0}%", i * 100 / rt.Count));
                }
                ConsoleHelper.Write(" OK ");

                return true;
            }
        }

        bool _loadCall(CallLoad call, string percent)
        {
            if (m_Config.LogLoadProcessDetail)
                ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", call.ToString());
            else ConsoleHelper.Write("\r\n{0} -> {1} ", percent ?? "", call.ToString());

            // Each number is replaced by its normalised form; a call is rejected unless exactly
            // one phone is recognised in the text.
            if ((call.From = this._correctPhone(call.From)) == null)
                return false; // нет возможности скоррекировать!
            if ((call.To = this._correctPhone(call.To)) == null)
                return false; // нет возможности скоррекировать!

            // The calls table is locked on its own as well, because new keys come from the current
            // maximum key plus one.
            lock (this.m_Index.Calls0)
            {
                this.m_Index.Calls0.Save(call);
            }
            return true;
        }

        string _correctPhone(string phone)
        {
            List<string> li = SemanticHelper.GetPhones(phone);
            if (li == null || li.Count != 1)
                return null;
            return li[0];
        }
    }
}
