// Stand-in for the SDK's geographic analyzer: it is registered and runs, but finds nothing; no served package does this
// work, and its callers only initialise it and type-test its entities.
namespace Dratalix.Ner.Geo
{
    /// <summary>
    /// Сущность (географический)
    /// </summary>
    public class GeoReferent : Referent
    {
        public const string OBJ_TYPENAME = "GEO";

        public GeoReferent() : base(OBJ_TYPENAME)
        {
        }
    }

    /// <summary>
    /// Анализатор (географический, заглушка)
    /// </summary>
    public class GeoAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "GEO";

        public override string Name { get { return ANALYZER_NAME; } }

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new GeoAnalyzer());
        }
    }
}
