/*
 * Runs the processor over a two-sentence Russian text and checks the organization entities it
 * returns, and that breaking a run from a Progress handler stops it. Each test builds a fresh
 * processor through Create, which initializes the processor service and the organization analyzer
 * before creating the processor.
 */
using System.Collections.Generic;
using System.Linq;
using Dratalix.Ner;
using Dratalix.Ner.Org;
using Xunit;

namespace Dratalix.Tests.Ner
{
    public class OrganizationAnalyzerTests
    {
        /// <summary>
        /// The first organization name occurs once on each line, and the department phrase comes
        /// right before its first occurrence, which the first test relies on.
        /// </summary>
        const string Text = "Вчера отдел № 5 ООО «Ромашка» подписал договор с компанией «Лютик».\nДиректор ООО «Ромашка» доволен.";

        static Processor Create()
        {
            ProcessorService.Initialize();
            OrganizationAnalyzer.Initialize();
            return ProcessorService.CreateProcessor();
        }

        [Fact]
        public void FindsOrganizationsAndTheDepartmentBeforeOne()
        {
            using (Processor proc = Create())
            {
                AnalysisResult ar = proc.Process(new SourceOfAnalysis(Text), null, null);
                List<OrganizationReferent> orgs = ar.Entities.OfType<OrganizationReferent>().ToList();
                Assert.Equal(3, orgs.Count);
                Assert.All(orgs, o => Assert.Equal("ORGANIZATION", o.TypeName));
                OrganizationReferent rom = orgs.Single(o => o.Names.Contains("РОМАШКА"));
                Assert.Equal(new[] { "ООО «Ромашка»", "ООО «Ромашка»" }, rom.Occurrence.Select(a => a.GetText()));
                OrganizationReferent lut = orgs.Single(o => o.Names.Contains("ЛЮТИК"));
                Assert.Equal("компанией «Лютик»", lut.Occurrence.Single().GetText());
                // The department is picked by its Unit profile, and Higher must be the very same
                // referent object as the first organization, not an equal copy.
                OrganizationReferent dep = orgs.Single(o => o.Profiles.Contains(OrgProfile.Unit));
                Assert.Equal("5", dep.Number);
                Assert.Same(rom, dep.Higher);
                Assert.Equal("отдел № 5", dep.Occurrence.Single().GetText());
            }
        }

        [Fact]
        public void BreakProcessStopsTheRunAndProgressReportsIt()
        {
            using (Processor proc = Create())
            {
                List<string> messages = new List<string>();
                // The handler breaks on the first report with a non-negative percentage, and the
                // messages it records must include the break notice, which also lands in the
                // result's log.
                proc.Progress += (s, e) =>
                {
                    messages.Add(e.UserState as string);
                    if (e.ProgressPercentage >= 0)
                        proc.BreakProcess();
                };
                AnalysisResult ar = proc.Process(new SourceOfAnalysis(Text), null, null);
                Assert.True(ar.IsBreaked);
                // A broken run is expected to return no entities at all, not the ones found before
                // the break.
                Assert.Empty(ar.Entities);
                Assert.Contains("Обработка прервана", messages);
                Assert.Contains("Обработка прервана", ar.Log);
            }
        }
    }
}
