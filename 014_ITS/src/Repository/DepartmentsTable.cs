/*
 * Stores departments in the key-value "departments" table by their Id. Each department is packed
 * into a byte record and unpacked again by RestoreDep, which tolerates records that end early.
 */
namespace ITS.Repository
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using EP.Repository;
  public class DepartmentsTable : KeyBaseTable
  {
    internal DepartmentsTable(IRepository index):base(index,"departments")
    {
    }
    /// <summary>
    /// Layout: Id (int32), ParentId (int32), Name, a single identity string slot, a short count,
    /// then that many identity strings.
    /// </summary>
    private static byte[] GetDepBytes(Department dep)
    {
      var ar=new List<byte>();
      ar.AddRange(BitConverter.GetBytes(dep.Id));
      ar.AddRange(BitConverter.GetBytes(dep.ParentId));
      BaseTable.GetBytesForString(ar, dep.Name);
      
      // Fills the single identity slot that RestoreDep reads before the count. Writing null here
      // keeps that slot empty, so identities come only from the counted list.
      BaseTable.GetBytesForString(ar,null);

      // external identities
      ar.AddRange(BitConverter.GetBytes((short)dep.ExternIdentities.Count));
      foreach(string ids in dep.ExternIdentities)
      {
        BaseTable.GetBytesForString(ar,ids);
      }
      return ar.ToArray();
    }
    public static Department RestoreDep(byte[] data, Department dep)
    {
      if(data.Length<10)return null;
      int pos=0;
      dep.Id=BitConverter.ToInt32(data,pos); pos+=4;
      dep.ParentId=BitConverter.ToInt32(data,pos); pos+=4;
      dep.Name=BaseTable.ToString(data,ref pos);
      // A record that ends after the name, or after the single slot, still returns the department
      // with the fields read so far.
      if(pos+2>=data.Length)return dep;
      var ids=BaseTable.ToString(data,ref pos);
      if(!string.IsNullOrEmpty(ids))dep.ExternIdentities.Add(ids);

      if(pos+2>=data.Length)return dep;
      short cids=BitConverter.ToInt16(data,pos);pos+=2;
      for(;cids>0;cids--)
      {
        ids=BaseTable.ToString(data,ref pos);
        if(!string.IsNullOrEmpty(ids))dep.ExternIdentities.Add(ids);
      }
      return dep;
    }
    public void UploadDepartment(Department d)
    {
      // A department without a positive Id gets the largest stored key plus one.
      if(d.Id<1)d.Id=GetMaxKey()+1;
      WriteKeyData(d.Id,GetDepBytes(d));
    }
  }
}
