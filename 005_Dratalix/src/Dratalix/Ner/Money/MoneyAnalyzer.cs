// Stand-in for the SDK's money analyzer: it is registered and runs, but finds nothing; no served package does this
// work, and its callers only initialise it.
namespace Dratalix.Ner.Money
{
    /// <summary>
    /// Анализатор (денежные суммы, заглушка)
    /// </summary>
    public class MoneyAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "MONEY";

        public override string Name { get { return ANALYZER_NAME; } }

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new MoneyAnalyzer());
        }
    }
}
