using System;

namespace ITS
{
    /// <summary>
    /// Состояние индекса
    /// </summary>
    public class Info
    {
        /// <summary>
        /// Уникальный идентификатор индекса
        /// </summary>
        public string IndexId;
        public int PersonsCount;
        public int TermsCount;
        public int BigramsCount;
        public long ContactsCount;
        public long PersonsLinksCount;
        /// <summary>
        /// Загружено, но ещё не проиндексировано: коммуникации, звонки, термины, биграммы
        /// </summary>
        public long CommunicationsLoadCount;
        public long CallsLoadCount;
        public long TermsLoadCount;
        public long BigramsLoadCount;
        /// <summary>
        /// Свободно на диске (-1 - неизвестно)
        /// </summary>
        public long DiskFreeSpace;
        /// <summary>
        /// Размер файлов индекса
        /// </summary>
        public long DiskIndexSize;
        /// <summary>
        /// Идёт индексирование
        /// </summary>
        public bool UploadIndexRegim;
        /// <summary>
        /// Есть данные для индексирования
        /// </summary>
        public bool NeedUploadIndex;

        public override string ToString()
        {
            return string.Format("Persons: {0}, Terms: {1}, Bigrams: {2}, Contacts: {3}, Links: {4}, To index: {5} communications, {6} calls",
                this.PersonsCount, this.TermsCount, this.BigramsCount, this.ContactsCount, this.PersonsLinksCount, this.CommunicationsLoadCount, this.CallsLoadCount);
        }
    }

    /// <summary>
    /// Контакт двух персон (письмо или звонок)
    /// </summary>
    public class Contact
    {
        public int Id;
        public int FromId;
        public int ToId;
        public DateTime Date;
        /// <summary>
        /// Число терминов письма или длительность звонка
        /// </summary>
        public int Value;
        public bool IsCall;

        public override string ToString()
        {
            return string.Format("{0} -> {1} {2} {3}{4}", this.FromId, this.ToId, this.Date, this.Value, this.IsCall ? " call" : "");
        }
    }

    /// <summary>
    /// Связь двух персон
    /// </summary>
    public class PersonsLink
    {
        public int Id1;
        public int Id2;
        /// <summary>
        /// Кто вторая персона
        /// </summary>
        public string Spelling2;
        public int MailsCount;
        public int CallsCount;
        /// <summary>
        /// Общих значимых терминов и биграмм
        /// </summary>
        public int CommonSignificItems;

        public override string ToString()
        {
            return string.Format("{0}: mails {1}, calls {2}, common {3}", this.Spelling2 ?? this.Id2.ToString(), this.MailsCount, this.CallsCount, this.CommonSignificItems);
        }
    }
}
