/*
 * Stores persons in the key-value "persons" table by their Id. GetPersonBytes packs a person into
 * a byte record; RestorePerson unpacks it into a caller-supplied object and stops early on short
 * records. UploadPerson flushes the table after every write.
 */
namespace ITS.Repository
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using EP.Repository;

  public class PersonsTable : KeyBaseTable
  {
    internal PersonsTable(IRepository index):base(index,"persons")
    {
    }
    /// <summary>
    /// Layout: Id, a constant byte 1, an expired byte, DepartmentId, TermsCount and BigramsCount
    /// (int32 each), a short attribute count with name/value string pairs, SignificItemsCount
    /// (int32), then a short count of identity strings.
    /// </summary>
    private static byte[] GetPersonBytes(Person p)
    {
      var ar=new List<byte>();
      ar.AddRange(BitConverter.GetBytes(p.Id));
      ar.Add(1);
      ar.Add(p.IsExpired?(byte)1:(byte)0);
      ar.AddRange(BitConverter.GetBytes(p.DepartmentId));
      ar.AddRange(BitConverter.GetBytes(p.TermsCount));
      ar.AddRange(BitConverter.GetBytes(p.BigramsCount));
      ar.AddRange(BitConverter.GetBytes((short)p.Attrs.Count));
      foreach(var a in p.Attrs)
      {
        BaseTable.GetBytesForString(ar,a.Name);
        BaseTable.GetBytesForString(ar,a.Value);
      }
      ar.AddRange(BitConverter.GetBytes(p.SignificItemsCount));
      ar.AddRange(BitConverter.GetBytes((short)p.ExternIdentities.Count));
      foreach(string ids in p.ExternIdentities)
      {
        BaseTable.GetBytesForString(ar,ids);
      }
      return ar.ToArray();
    }
    public static Person RestorePerson(byte[] data, Person p)
    {
      // 20 bytes is the fixed head: 4 + 1 + 1 + 4 + 4 + 4 + 2 for the attribute count.
      if(data.Length<20)return null;
      int pos=0;
      p.Id=BitConverter.ToInt32(data,pos); pos+=4;
      pos++;
      if(data[pos]!=0)p.IsExpired=true;
      pos++;
      p.DepartmentId=BitConverter.ToInt32(data,pos); pos+=4;
      p.TermsCount=BitConverter.ToInt32(data,pos); pos+=4;
      p.BigramsCount=BitConverter.ToInt32(data,pos); pos+=4;
      short cnt=BitConverter.ToInt16(data,pos);pos+=2;
      for(;cnt>0;cnt--)
      {
        // Each attribute string is read inline as a 16-bit length followed by UTF-8 bytes. A
        // length below 1, or one that runs past the end, makes the whole restore return null,
        // leaving p partly filled.
        if(pos+2>data.Length)return null;
        short len=BitConverter.ToInt16(data,pos);pos+=2;
        if(len<1 || pos+len>data.Length)return null;
        var name=Encoding.UTF8.GetString(data,pos,len); pos+=len;
        if(pos+2>data.Length)return null;
        len=BitConverter.ToInt16(data,pos);pos+=2;
        if(len<1 || pos+len>data.Length)return null;
        var value=Encoding.UTF8.GetString(data,pos,len); pos+=len;
        p.Attrs.Add(new PersonBase.PersonAttrs() {Name=name, Value=value});
      }
      // A record that ends after the attributes still yields the person, with SignificItemsCount
      // and identities left untouched.
      if(pos+4>data.Length)return p;
      p.SignificItemsCount=BitConverter.ToInt32(data,pos); pos+=4;
      if(pos+2>=data.Length)return p;
      short cids=BitConverter.ToInt16(data,pos);pos+=2;
      for(;cids>0;cids--)
      {
        string ids=BaseTable.ToString(data,ref pos);
        if(!string.IsNullOrEmpty(ids))p.ExternIdentities.Add(ids);
      }
      return p;
    }
    public bool LoadPerson(Person p)
    {
      var b=ReadKeyData(p.Id);
      if(b==null)return false;
      // The result of RestorePerson is not checked, so this returns true whenever any data exists
      // for the Id.
      RestorePerson(b,p);
      return true;
    }

    public void UploadPerson(Person p)
    {
      if(p.Id<1)p.Id=GetMaxKey()+1;
      WriteKeyData(p.Id,GetPersonBytes(p));
      this.Flush();
    }
  }
}
