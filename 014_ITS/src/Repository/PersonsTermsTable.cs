/*
 * Collects per-person, per-term statistics in memory and writes them to a fixed-record table in
 * bulk. Add merges repeated person–term pairs in the buffer. The buffer is written through
 * AddFixRecord once it holds more than a million distinct pairs, and also on Flush or Close.
 */
namespace ITS.Repository
{
  using System.Collections.Generic;
  using EP.Repository;
  using ITS.Ex;

  public class PersonsTermsTable : FixRecordBaseTable
  {
    /// <summary>
    /// One buffered entry: counts, a coefficient and the term's significance.
    /// </summary>
    struct Stat
    {
      public int Send;
      public int Received;
      public float Coef;
      public float TermSign;
    }
    private int m_BufCount;
    private bool inSave;
    private SortedDictionary<int, SortedDictionary<int, Stat>> m_Buf =new SortedDictionary<int, SortedDictionary<int, Stat>>();
    internal PersonsTermsTable(IRepository index,string name="persons_terms"):base(index,name)
    {
      // The record columns are the key "term", two count columns flagged MergeAdd, and two float
      // columns; AddFixRecord receives values in this order after the person id.
      this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name="term", IsKey=true });
      this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "send", MergeAdd = true});
      this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "received", MergeAdd = true});
      this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "coef", IsFloat = true});
      this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "sign", IsFloat = true});
    }
    public override long Size
    {
      // Counts roughly 16 bytes for each buffered pair that has not yet been written.
      get { return base.Size+this.m_BufCount*16; }
    }
    private void _saveBuf()
    {
      // Returns at once if a save is already running, so a nested call through the overridden
      // Flush or Close cannot write the buffer twice.
      if(inSave)return;
      inSave=true;
      // SortedDictionary hands out persons, and within each person their terms, in ascending id
      // order.
      foreach(var pa in this.m_Buf)
        foreach(var te in pa.Value)
        {
          this.AddFixRecord(pa.Key,te.Key,te.Value.Send,te.Value.Received,te.Value.Coef,te.Value.TermSign);
        }
      this.m_Buf.Clear();
      this.m_BufCount=0;
      base.Flush();
      inSave=false;
    }
    public override void Flush()
    {
      _saveBuf();
      base.Flush();
    }
    public override void Close()
    {
      _saveBuf();
      base.Close();
    }
    public void Add(int personId, int termId, int sendCount, int receivedCount, float coef, float termSign)
    {
      SortedDictionary<int,Stat> te=null;
      if(!this.m_Buf.TryGetValue(personId, out te))this.m_Buf.Add(personId,te=new  SortedDictionary<int,Stat>());
      Stat e;
      if(!te.TryGetValue(termId,out e))
      {
        te.Add(termId,new Stat() {Send=sendCount, Received=receivedCount, Coef=coef, TermSign=termSign});
        this.m_BufCount++;
      }
      else te[termId]=new Stat() {Send=sendCount+e.Send,Received=receivedCount+e.Received, Coef=coef+e.Coef, TermSign=e.TermSign};
      // Only new pairs raise m_BufCount, so merges into an existing pair never trigger a save.
      if(this.m_BufCount>1000000)_saveBuf();
    }
  }
}
