/*
 * Checks the local repository's storage rules. Keys keep growing across reopening and the highest
 * key survives a removal, and a second open of a folder in use fails. Fixed-size records added
 * under one base key are merged by their key fields, summed, and read back sorted, both within one
 * Flush and across several.
 */
using System;
using System.IO;
using ITS;
using ITS.Repository;
using Xunit;

namespace Dratalix.Tests.ITS
{
    [Collection("ITS")]
    public class RepositoryTests
    {
        static LocalRepository Open(string dir)
        {
            LocalRepository r = new LocalRepository();
            r.Initialize(dir, false);
            return r;
        }

        [Fact]
        public void KeysGrowAndSurviveReopen()
        {
            string dir = EngineTests.NewDir();
            using (LocalRepository r = Open(dir))
            {
                for (int i = 0; i < 3; i++)
                    r.Contacts.Save(new Contact() { FromId = i + 1, ToId = 9, Date = new DateTime(2026, 1, i + 1) });
                r.Persons.UploadPerson(new Person() { Attrs = { new PersonBase.PersonAttrs() { Name = PersonBase.AttrSurname, Value = "Иванов" } } });
                r.Persons.RemoveKeyData(1);
                // Opening the folder again while the first repository holds it throws a plain
                // Exception.
                Assert.Throws<Exception>(() => Open(dir));
            }
            using (LocalRepository r = Open(dir))
            {
                Contact c = new Contact() { FromId = 4, Date = DateTime.Now };
                r.Contacts.Save(c);
                // Three contacts were saved before reopening, so the next key is 4.
                Assert.Equal(4, c.Id);
                r.Contacts.BeginFetchAllContacts(1);
                var list = r.Contacts.FetchContacts(10);
                // Fetching from 1 returns keys 2, 3 and 4; key 1 is not part of the result.
                Assert.Equal(new[] { 2, 3, 4 }, list.ConvertAll(x => x.Id));
                Assert.Equal(new DateTime(2026, 1, 2), list[0].Date);
                Assert.Null(r.Contacts.FetchContacts(10));
                Assert.Equal(0, r.Persons.RecordsCount);
                // The removed person leaves no record, but the highest key stays 1.
                Assert.Equal(1, r.Persons.GetMaxKey());
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FixedRecordsMergeByKeyFieldsAndKeepKeyOrder()
        {
            string dir = EngineTests.NewDir();
            using (LocalRepository r = Open(dir))
            {
                r.BigramsPersons.Add(5, 30, 2, 1, 0);
                r.BigramsPersons.Add(5, 30, 2, 0, 2);
                r.BigramsPersons.Add(5, 30, 2, 0, 3);
                r.BigramsPersons.Add(5, 20, 7, 1, 0);
                r.BigramsPersons.Add(5, 20, 1, 2, 0);
                r.BigramsPersons.Flush();
                r.BigramsPersons.Add(5, 20, 7, 3, 1);
                r.BigramsPersons.Add(2, 20, 7, 1, 0);
                r.BigramsPersons.Flush();
                r.PersonsPersons.Add(1, 2, 0, 0, 3f);
                r.PersonsPersons.Flush();
                // No Flush follows this Add before the repository is disposed.
                r.PersonsPersons.Add(1, 2, 1, 1, 0);
            }
            using (LocalRepository r = Open(dir))
            {
                var buf = r.BigramsPersons.GetFixRecords(5);
                // по term2, затем по person; send (MergeAdd) сложен, received тоже
                Assert.Equal(new[] { 20, 20, 30 }, new[] { buf.GetInt(0, 0), buf.GetInt(0, 1), buf.GetInt(0, 2) });
                Assert.Equal(new[] { 1, 7 }, new[] { buf.GetInt(1, 0), buf.GetInt(1, 1) });
                // Row 1 (term2 20, person 7) got 1 before the first Flush and 3 after it, summed
                // to 4; its received value is 1.
                Assert.Equal(4, buf.GetInt(2, 1));
                Assert.Equal(1, buf.GetInt(3, 1));
                // Row 2 (term2 30, person 2) merged three adds with received 0, 2 and 3 into 5.
                Assert.Equal(5, buf.GetInt(3, 2));
                // Find returns the first row with that term2, or -1 when none has it.
                Assert.Equal(0, buf.Find(20));
                Assert.Equal(2, buf.Find(30));
                Assert.Equal(-1, buf.Find(25));
                r.BigramsPersons.BeginFetchAllFixRecordsBuffer(1);
                // Base key 5 was written before 2, yet the fetch returns keys in ascending order.
                Assert.Equal(new[] { 2, 5 }, r.BigramsPersons.FetchFixRecordsBuffer(10).ConvertAll(b => b.BaseKey));
                var pp = r.PersonsPersons.GetFixRecords(1);
                Assert.Equal(1, pp.GetInt(1, 0));
                Assert.Equal(3f, pp.GetFloat(0, 0));
            }
            Directory.Delete(dir, true);
        }
    }
}
