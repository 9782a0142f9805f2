/*
 * Stores terms in the key-value "terms" table by their Id. Each record is a 20-byte fixed head
 * (Id, Signific, a curse flag stored as a float, TotalCount, PersonsCount) followed by Spelling
 * and Samples strings. Records can be loaded one at a time, with their head overwritten in place,
 * or read in batches through a cursor that BeginFetchAllTerms sets and FetchTerms advances.
 */
namespace ITS.Repository
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using EP.Repository;
  using ITS.Ex;
  public class TermsTable : KeyBaseTable
  {
    private const int SignificDisp=4;
    public class TermFactory
    {
      public virtual Term CreateTerm()
      {
        return new Term();
      }
    }
    /// <summary>
    /// One shared parameter object that only asks for samples. LoadTerm uses it whenever samples
    /// are wanted.
    /// </summary>
    private static ITS.Ex.GetItemsParameters m_ParLoadSamples=new GetItemsParameters() {LoadSamples=true};
    private TermFactory m_Factory;
    private int m_FetchLastId;
    internal TermsTable(IRepository index):base(index,"terms")
    {
    }
    private static bool RestoreTerm(Term t, byte[] data, bool ignoreSpelling, GetItemsParameters par)
    {
      // Requires the 20-byte head plus two more bytes.
      if(data.Length<22)return false;
      int pos=0;
      t.Id=BitConverter.ToInt32(data,pos); pos+=4;
      t.Signific=BitConverter.ToSingle(data,pos); pos+=4;
      // Each threshold rejects the term as soon as its field fails. Fields read before that point
      // stay set on t.
      if(par!=null && par.MinSignific>0f && t.Signific<par.MinSignific)return false;
      float f=BitConverter.ToSingle(data,pos); pos+=4;
      if(f==1)t.IsCurse=true;
      else t.IsCurse=false;
      t.TotalCount=BitConverter.ToInt32(data,pos); pos+=4;
      if(par!=null && par.MinTotalCount>0 && t.TotalCount<par.MinTotalCount)return false;
      t.PersonsCount=BitConverter.ToInt32(data,pos); pos+=4;
      if(par!=null && par.MinPersonsCount>0 && t.PersonsCount<par.MinPersonsCount)return false;
      // When the spelling is not needed and samples are not requested, reading stops after the
      // fixed head.
      if(ignoreSpelling && (par==null || !par.LoadSamples))return true;
      // A null result keeps whatever Spelling t already had.
      t.Spelling=BaseTable.ToString(data,ref pos,ignoreSpelling)??t.Spelling;
      if(par!=null && par.LoadSamples)t.Samples=BaseTable.ToString(data,ref pos,false);
      return true;
    }
    private static byte[] GetTermBytes(Term t, bool fixFieldsOnly=false)
    {
      var ar=new List<byte>();
      ar.AddRange(BitConverter.GetBytes(t.Id));
      ar.AddRange(BitConverter.GetBytes(t.Signific));
      ar.AddRange(BitConverter.GetBytes(t.IsCurse?(float)1:(float)0));
      ar.AddRange(BitConverter.GetBytes(t.TotalCount));
      ar.AddRange(BitConverter.GetBytes(t.PersonsCount));
      if(!fixFieldsOnly)
      {
        BaseTable.GetBytesForString(ar,t.Spelling);
        BaseTable.GetBytesForString(ar,t.Samples);
      }
      return ar.ToArray();
    }
    public void UploadTerm(Term t, bool onlyFixFields)
    {
      // Overwrites only the 20-byte head, so the stored Spelling and Samples remain. Terms without
      // a positive Id are skipped.
      if(onlyFixFields)
      {
        // Обновляем только первые 20 байт записи
        if(t.Id<1)return;
        byte[] arr=GetTermBytes(t,true);
        this.UpdateStartOfData(t.Id,arr);
        return;
      }
      // Terms without a Spelling are never written in full, and so never get a new Id.
      if(t.Spelling==null)return;
      if(t.Id<1)t.Id=GetMaxKey()+1;
      WriteKeyData(t.Id,GetTermBytes(t));
    }
    public float GetTermSignific(int termId)
    {
      // Reads only the first 8 bytes; Signific sits at offset 4. A missing or short record gives
      // 0.
      byte[] b=ReadKeyData(termId,8);
      if(b==null || b.Length<8)return 0;
      return BitConverter.ToSingle(b,4);
    }
    public bool LoadTerm(Term t, bool ignoreSamples)
    {
      if(t==null)return false;
      byte[] b=null;
      if(t.Id>0)b=this.ReadKeyData(t.Id);
      if(b==null)return false;
      // A spelling already set on t is passed as ignoreSpelling. With ignoreSamples false, the
      // shared samples parameters also make the method read Samples.
      return RestoreTerm(t,b,t.Spelling!=null,ignoreSamples?null:m_ParLoadSamples);
    }
    /// <summary>
    /// Must be called before FetchTerms. It sets the cursor to one below firstId and picks the
    /// factory that creates fetched terms.
    /// </summary>
    public  void BeginFetchAllTerms(int firstId=1, TermFactory factory=null)
    {
      this.m_Factory=factory??new TermFactory();
      this.m_FetchLastId=firstId-1;
    }
    public List<ITS.Term> FetchTerms(GetItemsParameters par, int maxCount=1000)
    {
      // Returns null once the cursor passes the largest key. This marks the end, while an empty
      // list only means no term in this batch qualified.
      this.m_FetchLastId++;
      if(this.m_FetchLastId>GetMaxKey())return null;
      var recs=this.ReadKeysData(this.m_FetchLastId,maxCount);
      var rzs=new List<Term>();
      if(recs==null)
      {
        // With no records in the range, the cursor jumps ahead. For example, from 0 with maxCount
        // 1000 it becomes 1 and then 1000, so the next call starts at 1001.
        this.m_FetchLastId+=maxCount-1;
        return rzs;
      }
      foreach(var rec in recs)
      {
        var t=this.m_Factory.CreateTerm();
        t.Id=rec.Key;
        bool wasLoad=RestoreTerm(t,rec.Value,false,par);
        if(wasLoad)rzs.Add(t);
        // The cursor follows every record read, including those the filters reject, so they are
        // not read again.
        this.m_FetchLastId=rec.Key;
      }
      return rzs;
    }
  }
}
