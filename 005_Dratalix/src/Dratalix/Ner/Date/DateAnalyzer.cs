// Stand-in for the SDK's date analyzer: it is registered and runs, but finds nothing; no served package does this
// work, and its callers only initialise it and type-test its entities.
namespace Dratalix.Ner.Date
{
    /// <summary>
    /// Сущность (даты)
    /// </summary>
    public class DateReferent : Referent
    {
        public const string OBJ_TYPENAME = "DATE";

        public DateReferent() : base(OBJ_TYPENAME)
        {
        }
    }

    /// <summary>
    /// Анализатор (даты, заглушка)
    /// </summary>
    public class DateAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "DATE";

        public override string Name { get { return ANALYZER_NAME; } }

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new DateAnalyzer());
        }
    }
}
