using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Ner.Testing
{
    /// <summary>
    /// Состояние теста после выполнения
    /// </summary>
    public enum TestState
    {
        NotRun,
        Passed,
        Failed,
    }

    /// <summary>
    /// Регрессионный тест: текст и ожидаемые из него сущности (строки Referent.ToString());
    /// может содержать вложенные тесты
    /// </summary>
    public class Test
    {
        /// <summary>
        /// Название теста
        /// </summary>
        public string Name;
        /// <summary>
        /// Анализируемый текст
        /// </summary>
        public string Text;
        /// <summary>
        /// Ожидаемые сущности (каждая в виде Referent.ToString())
        /// </summary>
        public List<string> Expected = new List<string>();
        /// <summary>
        /// Результат последнего выполнения
        /// </summary>
        public TestState State;
        /// <summary>
        /// Расхождения последнего выполнения (пусто, если тест пройден)
        /// </summary>
        public List<string> Errors = new List<string>();
        /// <summary>
        /// Сущности, найденные при последнем выполнении
        /// </summary>
        public List<string> Found = new List<string>();

        List<Test> m_Children = new List<Test>();
        bool m_Changed;

        public IEnumerable<Test> Children { get { return m_Children; } }
        public Test Parent { get; private set; }

        /// <summary>
        /// Корень коллекции
        /// </summary>
        public RootTest Root
        {
            get
            {
                Test t = this;
                while (t.Parent != null)
                    t = t.Parent;
                return t as RootTest;
            }
        }

        /// <summary>
        /// Изменена ли коллекция, в которую входит тест (флаг хранится в корне)
        /// </summary>
        public bool IsChanged
        {
            get { Test r = (Test)this.Root ?? this; return r.m_Changed; }
            set { Test r = (Test)this.Root ?? this; r.m_Changed = value; }
        }

        /// <summary>
        /// Добавить вложенный тест (перед тестом before, если он задан)
        /// </summary>
        public void AddChild(Test t, Test before = null)
        {
            if (t.Parent != null)
                t.Parent.RemoveChild(t);
            int i = before == null ? -1 : m_Children.IndexOf(before);
            if (i < 0)
                m_Children.Add(t);
            else
                m_Children.Insert(i, t);
            t.Parent = this;
            this.IsChanged = true;
        }

        public void RemoveChild(Test t)
        {
            if (!m_Children.Remove(t))
                return;
            this.IsChanged = true;
            t.Parent = null;
        }

        static Processor m_Proc;

        /// <summary>
        /// Выполнить тест: обработать текст и сравнить найденные сущности с ожидаемыми
        /// </summary>
        /// <param name="includeChildren">тест не пройден и тогда, когда не пройден вложенный</param>
        /// <param name="throwOnError">ошибку обработки пробросить (иначе тест помечается непройденным)</param>
        public void Run(bool includeChildren, bool throwOnError)
        {
            this.Errors.Clear();
            this.Found.Clear();
            if (!string.IsNullOrEmpty(this.Text))
            {
                try
                {
                    if (m_Proc == null)
                        m_Proc = ProcessorService.CreateProcessor();
                    AnalysisResult ar = m_Proc.Process(new SourceOfAnalysis(this.Text), null, null);
                    foreach (Referent r in ar.Entities)
                        this.Found.Add(r.ToString());
                    foreach (string e in this.Expected)
                    {
                        if (!this.Found.Contains(e))
                            this.Errors.Add("Не найдено: " + e);
                    }
                    foreach (string f in this.Found)
                    {
                        if (!this.Expected.Contains(f))
                            this.Errors.Add("Лишнее: " + f);
                    }
                }
                catch (Exception ex)
                {
                    if (throwOnError)
                        throw;
                    this.Errors.Add("Ошибка: " + ex.Message);
                }
            }
            if (includeChildren)
            {
                foreach (Test ch in m_Children)
                {
                    if (ch.State == TestState.Failed)
                        this.Errors.Add("Не пройден вложенный тест: " + ch.ToString());
                }
            }
            this.State = this.Errors.Count == 0 ? TestState.Passed : TestState.Failed;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Name))
                return this.Name;
            if (string.IsNullOrEmpty(this.Text))
                return "Новый тест";
            return this.Text.Length > 40 ? this.Text.Substring(0, 40) + "..." : this.Text;
        }

        internal void WriteXml(XmlWriter xml)
        {
            if (this.Name != null)
                xml.WriteAttributeString("name", this.Name);
            if (this.Text != null)
                xml.WriteElementString("text", this.Text);
            foreach (string e in this.Expected)
                xml.WriteElementString("entity", e);
            foreach (Test ch in m_Children)
            {
                xml.WriteStartElement("test");
                ch.WriteXml(xml);
                xml.WriteEndElement();
            }
        }

        internal void ReadXml(XmlNode node)
        {
            this.Name = node.Attributes["name"] == null ? null : node.Attributes["name"].Value;
            foreach (XmlNode x in node.ChildNodes)
            {
                if (x.LocalName == "text")
                    this.Text = x.InnerText;
                else if (x.LocalName == "entity")
                    this.Expected.Add(x.InnerText);
                else if (x.LocalName == "test")
                {
                    Test ch = new Test();
                    ch.ReadXml(x);
                    m_Children.Add(ch);
                    ch.Parent = this;
                }
            }
        }
    }
}
