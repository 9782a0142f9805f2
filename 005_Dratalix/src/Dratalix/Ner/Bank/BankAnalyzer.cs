// Stand-in for the SDK's bank data analyzer: it is registered and runs, but finds nothing; no served package does this
// work, and its callers only initialise it.
namespace Dratalix.Ner.Bank
{
    /// <summary>
    /// Анализатор (банковские реквизиты, заглушка)
    /// </summary>
    public class BankAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "BANKDATA";

        public override string Name { get { return ANALYZER_NAME; } }

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new BankAnalyzer());
        }
    }
}
