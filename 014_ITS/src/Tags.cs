namespace ITS.Tags
{
    // Номера полей записей таблиц с фиксированными записями (EP.Repository.FixRecordBaseTable):
    // целые и вещественные поля нумеруются отдельно, в порядке объявления в таблице.

    /// <summary>
    /// Поля TermsPersonsTable
    /// </summary>
    public static class TermsPersonsKeys
    {
        public const int PersonId = 0;
        public const int MailsSentCount = 1;
        public const int MailsReceiveCount = 2;
        /// <summary>
        /// Вещественное поле
        /// </summary>
        public const int Rank = 0;
    }

    /// <summary>
    /// Поля TermsEmployeesTable
    /// </summary>
    public static class TermsEmployeesKeys
    {
        public const int PersonId = 0;
        /// <summary>
        /// Вещественное поле
        /// </summary>
        public const int Rank = 0;
    }

    /// <summary>
    /// Поля TermsTermsTable
    /// </summary>
    public static class TermsTermsKeys
    {
        public const int TermId = 0;
        /// <summary>
        /// Вещественные поля
        /// </summary>
        public const int Coef = 1;
        public const int CoefNorm = 2;
    }

    /// <summary>
    /// Поля TermsPersonsPersonsTable
    /// </summary>
    public static class TermsPersonsPersonsKeys
    {
        public const int FromPersonId = 0;
        public const int ToPersonId = 1;
        public const int TotalCount = 2;
    }

    /// <summary>
    /// Поля BigramsPersonsTable (и BigramsTable: PersonsCount, TotalCount, Signific)
    /// </summary>
    public static class BigramsPersonsKeys
    {
        public const int TermId2 = 0;
        public const int PersonId = 1;
        public const int MailsSentCount = 2;
        public const int MailsReceiveCount = 3;
        public const int PersonsCount = 1;
        public const int TotalCount = 2;
        /// <summary>
        /// Вещественные поля
        /// </summary>
        public const int Rank = 0;
        public const int Signific = 0;
    }

    /// <summary>
    /// Поля PersonsPersonsTable
    /// </summary>
    public static class PersonsPersonsKeys
    {
        public const int PersonId = 0;
        public const int MailsCount = 1;
        public const int CallsCount = 2;
        /// <summary>
        /// Вещественное поле
        /// </summary>
        public const int TermsBigramsCount = 0;
    }
}
