/*
 * Fixed term-pair records keyed by term1 and term2, with two float coefficients flagged MergeAdd
 * and a float sign field. Add fills those three fields from coef0, coef and ln and passes zeros in
 * the remaining slots.
 */
using System;

using EP.Repository;

namespace ITS.Repository
{
    /// <summary>
    /// Термин - термин idf
    /// </summary>
    public class TermsTermsTable : FixRecordBaseTable
    {
        internal TermsTermsTable(IRepository index) : base(index, "terms_terms")
        {
            m_FixRecordFields.Add(new FieldDefinition() { Name = "term2", IsKey = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "coef0", IsFloat = true, MergeAdd = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "coef", IsFloat = true, MergeAdd = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "sign", IsFloat = true });
        }

        public void Add(Int32 term1, Int32 term2, float coef0, float coef, float ln)
        {
            AddFixRecord(term1, term2, 0, 0, coef0, coef, ln, 0);
        }
    }
}
