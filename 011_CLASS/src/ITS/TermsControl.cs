namespace ITS
{
    /// <summary>
    /// Список термов движка с корректировкой значимости (это TermListControl под своим именем)
    /// </summary>
    public class TermsControl : TermListControl
    {
    }
}
