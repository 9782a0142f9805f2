/*
 * Loads a GAR index from gar.txt in a directory into memory and answers lookups by id, by parent,
 * by normalized name, and ancestry checks. The constructor reads each non-comment line through
 * GarObject.FromLine, counts objects by id prefix and indexes names. A second pass builds the
 * children map after all objects exist, and a third stores child counts. GarHelper keeps the open
 * index in a static field; ReloadObject rereads one object's line and copies its fields into both
 * the given instance and the indexed one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dratalix.Address.Internal
{
    /// <summary>
    /// Локальный индекс ГАР: директория с файлом gar.txt (строка на объект, формат GarObject.ToLine)
    /// и файлами houseerrors.ids, roomerrors.ids (идентификаторы ошибочных домов и помещений, int32)
    /// </summary>
    internal class GarIndex
    {
        /// <summary>
        /// Also used by ReloadObject to reread lines from the same file.
        /// </summary>
        internal const string FileName = "gar.txt";

        public string BaseDir;
        /// <summary>
        /// Counted by the first character of the id: 'a' areas, 'h' houses, anything else rooms.
        /// </summary>
        public int AreasCount;
        public int HousesCount;
        public int RoomsCount;

        /// <summary>
        /// Keyed by id; a later line with the same id replaces the earlier object.
        /// </summary>
        Dictionary<string, GarObject> m_Objects = new Dictionary<string, GarObject>();
        /// <summary>
        /// Keyed by parent id; the "" key lists objects without parents.
        /// </summary>
        Dictionary<string, List<GarObject>> m_Children = new Dictionary<string, List<GarObject>>();
        Dictionary<string, List<GarObject>> m_Names = new Dictionary<string, List<GarObject>>();

        public GarIndex(string dir)
        {
            this.BaseDir = dir;
            // Created first so the top-level list exists even when the file has no such objects.
            m_Children.Add("", new List<GarObject>());
            foreach (string line in File.ReadAllLines(Path.Combine(dir, FileName), Encoding.UTF8))
            {
                // Lines starting with '#' and lines FromLine returns null for are skipped; the id
                // must be non-empty because its first character is read.
                GarObject go = line.StartsWith("#") ? null : GarObject.FromLine(line);
                if (go == null)
                    continue;
                m_Objects[go.Id] = go;
                if (go.Id[0] == 'a')
                    this.AreasCount++;
                else if (go.Id[0] == 'h')
                    this.HousesCount++;
                else
                    this.RoomsCount++;
                this.AddNames(go);
            }
            // Runs after the whole file is loaded because a parent may appear after its children;
            // an object with several parents is listed under each.
            foreach (GarObject go in m_Objects.Values)
            {
                if (go.ParentIds.Count == 0)
                    m_Children[""].Add(go);
                foreach (string pid in go.ParentIds)
                    _add(m_Children, pid, go);
            }
            // Counts children over all hierarchies and all kinds of objects.
            foreach (GarObject go in m_Objects.Values)
                go.ChildrenCount = this.GetChildren(go.Id).Count;
        }

        /// <summary>
        /// Only area objects get names indexed; _add ignores repeats, so calling this again for the
        /// same object adds nothing twice, and names it no longer has are not removed.
        /// </summary>
        internal void AddNames(GarObject go)
        {
            AreaAttributes aa = go.Attrs as AreaAttributes;
            if (aa != null)
                foreach (string nam in aa.Names)
                    _add(m_Names, NormalizeName(nam), go);
        }

        static void _add(Dictionary<string, List<GarObject>> dic, string key, GarObject go)
        {
            List<GarObject> li;
            if (!dic.TryGetValue(key, out li))
                dic.Add(key, li = new List<GarObject>());
            if (!li.Contains(go))
                li.Add(go);
        }

        /// <summary>
        /// Имя для сравнения: верхний регистр, Ё=Е, без точек и кавычек, одиночные пробелы
        /// </summary>
        internal static string NormalizeName(string name)
        {
            // Example: "  ул.  «Ёлочная» " becomes "УЛ ЕЛОЧНАЯ"; leading whitespace is skipped,
            // runs collapse to one space, and Trim removes a trailing one.
            StringBuilder res = new StringBuilder();
            foreach (char ch in (name ?? "").ToUpper().Replace('Ё', 'Е'))
            {
                if (ch == '.' || ch == '"' || ch == '«' || ch == '»')
                    continue;
                if (char.IsWhiteSpace(ch))
                {
                    if (res.Length > 0 && res[res.Length - 1] != ' ')
                        res.Append(' ');
                }
                else
                    res.Append(ch);
            }
            return res.ToString().Trim();
        }

        public GarObject GetObject(string id)
        {
            GarObject res;
            m_Objects.TryGetValue(id ?? "", out res);
            return res;
        }

        /// <summary>
        /// Дочерние объекты (по всем иерархиям); null - объекты верхнего уровня
        /// </summary>
        public List<GarObject> GetChildren(string id)
        {
            // Returns the stored list itself, so callers must not modify it; an unknown id gets a
            // fresh empty list, and null maps to the top-level "" entry.
            List<GarObject> res;
            m_Children.TryGetValue(id ?? "", out res);
            return res ?? new List<GarObject>();
        }

        /// <summary>
        /// Дочерние объекты по порядку (уровень, текст); onlyAreas - без домов и помещений
        /// </summary>
        public List<GarObject> GetChildren(string id, bool onlyAreas)
        {
            // FindAll makes a new list, so sorting does not reorder the index; ties in level are
            // ordered by ToString in the current culture.
            List<GarObject> res = this.GetChildren(id).FindAll(o => !onlyAreas || o.Attrs is AreaAttributes);
            res.Sort((a, b) => a.Level != b.Level ? a.Level.CompareTo(b.Level) : string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture));
            return res;
        }

        /// <summary>
        /// Лежит ли объект под данным (по любой из иерархий)
        /// </summary>
        public bool IsUnder(GarObject obj, GarObject anc, int depth = 0)
        {
            // Walks every parent id depth-first; beyond depth 20 it answers false, which ends
            // recursion on cycles. An object is not under itself unless it lists itself as a
            // parent.
            if (obj == null || anc == null || depth > 20)
                return false;
            foreach (string pid in obj.ParentIds)
                if (pid == anc.Id || this.IsUnder(this.GetObject(pid), anc, depth + 1))
                    return true;
            return false;
        }

        /// <summary>
        /// Адресные объекты с таким текущим или прежним наименованием
        /// </summary>
        public List<GarObject> FindByName(string name)
        {
            List<GarObject> res;
            m_Names.TryGetValue(NormalizeName(name), out res);
            return res ?? new List<GarObject>();
        }

        /// <summary>
        /// Все регионы
        /// </summary>
        public List<GarObject> GetRegions()
        {
            return this.GetChildren(null).FindAll(o => o.RegionCode > 0);
        }

        /// <summary>
        /// Ids are built from the number with the 'a' or 'h' prefix used in the file; an unknown id
        /// gives Unknoun.
        /// </summary>
        public GarStatus GetStatus(int areaId)
        {
            GarObject go = this.GetObject("a" + areaId);
            return go == null ? GarStatus.Unknoun : go.Status;
        }

        public GarStatus GetHouseStatus(int houseId)
        {
            GarObject go = this.GetObject("h" + houseId);
            return go == null ? GarStatus.Unknoun : go.Status;
        }
    }

    internal static class GarHelper
    {
        /// <summary>
        /// Открытый локальный индекс (или null)
        /// </summary>
        public static GarIndex GarIndex;

        /// <summary>
        /// Перечитать объект из файла индекса
        /// </summary>
        public static bool ReloadObject(GarObject obj)
        {
            // Without an open index there is nothing to reload from.
            if (GarIndex == null || obj == null)
                return false;
            // Reads the whole file on each call; the tab after the id keeps "a1" from matching a
            // line for "a12".
            foreach (string line in File.ReadAllLines(Path.Combine(GarIndex.BaseDir, GarIndex.FileName), Encoding.UTF8))
            {
                if (!line.StartsWith(obj.Id + "\t"))
                    continue;
                GarObject go = GarObject.FromLine(line);
                // The given object and the indexed instance may differ, so both are updated;
                // ParentIds are not copied and the children map stays as it was.
                foreach (GarObject o in new GarObject[] { obj, GarIndex.GetObject(obj.Id) })
                {
                    if (o == null)
                        continue;
                    o.Guid = go.Guid;
                    o.Level = go.Level;
                    o.Attrs = go.Attrs;
                    o.Status = go.Status;
                    o.Expired = go.Expired;
                    o.RegionCode = go.RegionCode;
                }
                // Adds the reloaded names to the name index; names indexed earlier stay.
                GarIndex.AddNames(GarIndex.GetObject(obj.Id) ?? obj);
                return true;
            }
            return false;
        }
    }
}
