/*
 * Declares an engine contract that extends IEngineEx with setup, a read-only flag and paged
 * queries over term statistics. It also declares the plain value structs those queries return:
 * term–person send and receive counts with a coefficient, term counts for a sender–recipient pair,
 * and coefficients between two terms.
 */
namespace ITS
{
  using System.Collections.Generic;
  using Dratalix.Morph;
  using ITS.Load;
  using ITS.Ex;

  public interface IEngineInt : IEngineEx
  {
    /// <summary>
    /// When readOnly is omitted it is false.
    /// </summary>
    void Initialize(EngineConfig config, bool readOnly=false);
    bool ReadOnly{get;}
    /// <summary>
    /// Get all terms presented
    /// </summary>
    List<TermPersonInfo> GetTermsPersonsInfo(int firstTermId, int maxCount);
    /// <summary>
    /// Each query takes the id to start from and a cap on how many entries come back, so callers
    /// can page through terms.
    /// </summary>
    List<TermPersonInfo> GetTermsTextPersonsInfo(int firstTermId, int maxCount);
    List<TermPersonInfo> GetBigramsPersonsInfo(int firstTermId, int maxCount);
    List<TermPersonPersonInfo> GetTermsPersonsPersonsInfo(int firstTermId, int maxCount);
    List<TermTermInfo> GetTermsTermsInfo(int firstTermId, int maxCount);
  }
  public struct TermPersonInfo
  {
    public int TermId;
    public int Term2Id;
    public int PersonId;
    public int SendCount;
    public int ReceiveCount;
    public float Coef;
  }
  public struct TermPersonPersonInfo
  {
    public int TermId;
    public int FromPersonId;
    public int ToPersonId;
    public int TotalCount;
  }
  public struct TermTermInfo
  {
    public int Term1Id;
    public int Term2Id;
    public float Coef;
  }
}
