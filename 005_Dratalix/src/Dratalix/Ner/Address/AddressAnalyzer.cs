// Stand-in for the SDK's address analyzer: it is registered and runs, but finds nothing; no served package does this
// work, and its callers only initialise it.
namespace Dratalix.Ner.Address
{
    /// <summary>
    /// Анализатор (адреса, заглушка)
    /// </summary>
    public class AddressAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "ADDRESS";

        public override string Name { get { return ANALYZER_NAME; } }

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new AddressAnalyzer());
        }
    }
}
