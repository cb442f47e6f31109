/*
 * Runs against a MongoDB server named by CMongoFixture, which xUnit creates once and shares among
 * this class's tests. Each test builds its own CDbManager on that server and uses its own id(n)
 * values, so saved documents don't clash. The main test seeds companies, domains and contacts,
 * then runs QuariTro.exe under Mono with its answers on standard input. It then checks in the
 * database which merged contacts were split. The other tests call UnMergeContact,
 * GetAllDirectoriesGuids and CDbCmd.ChooseDomain directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using DorsaLix;
using FenroNix;
using Xunit;

namespace Tests
{
    public class QuariTroTests : IClassFixture<CMongoFixture>
    {
        private readonly CMongoFixture _fixture;
        private readonly CDbManager _manager;

        public QuariTroTests(CMongoFixture fixture)
        {
            _fixture = fixture;
            _manager = new CDbManager(fixture.Servername);
        }

        /// <summary>
        /// Saves a contact with one email, or none when email is null, plus the given directory and
        /// internal keys. It asserts the save succeeded, so later checks start from known data.
        /// </summary>
        private CContact add(string guid, string person, string domain, string directory, string email, params string[] keys)
        {
            var contact = new CContact
            {
                Guid = guid, PersonGuid = person, DomainGuid = domain,
                Emails = email == null ? null : new List<CContactInfo> { new CContactInfo { Value = email } },
                DirectoryInfos = new CDirectoryInfos { DirectoryGuid = directory, InternalKeys = keys.ToList() }
            };
            Assert.True(_manager.Save(contact).Ok);
            return contact;
        }

        private static string id(int n)
        {
            // The Guid's first field is n and the rest are zero, so id(12) always gives the same
            // string and different n give different Guids.
            return new Guid(n, 0, 0, new byte[8]).ToString();
        }

        private CContact get(string guid)
        {
            return _manager.Queryable<CContact>().Single(u => u.Guid == guid);
        }

        [Fact]
        public void QuariTroSplitsTheMergedContactsOfTheChosenCompany()
        {
            _manager.Save(new CCompany { Guid = id(12), Name = "Société A" });
            _manager.Save(new CCompany { Guid = id(13), Name = "Société B" });
            _manager.Save(new CDomain { Guid = id(14), Name = "a.fr", CompanyGuid = id(12) });
            _manager.Save(new CDomain { Guid = id(15), Name = "b.fr", CompanyGuid = id(12) });
            _manager.Save(new CDomain { Guid = id(16), Name = "c.fr", CompanyGuid = id(13) });
            // Contacts 1, 2, 4 and 5 share person id(1). Contacts 1, 2 and 3 are on a.fr and 4 is
            // on b.fr, both domains of company id(12), while 5 is on c.fr of company id(13).
            add(id(1), id(1), id(14), "dirA", "x@a.fr", "k1");
            add(id(2), id(1), id(14), "dirA", "x@a.fr", "k2");
            add(id(3), id(3), id(14), "dirB", null);
            add(id(4), id(1), id(15), "dirB", null, "k3");
            add(id(5), id(1), id(16), "dirC", "x@a.fr", "k4");

            // The program is found by swapping the Tests/bin part of this run's base directory.
            // The two asserts require the DorsaLix and MongoDB driver assemblies to be absent
            // beside it, so the run proves the program starts without those files.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("Tests", "bin"), Path.Combine("005_Costura", "bin")), "QuariTro.exe");
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(exe), "DorsaLix.dll")));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(exe), "MongoDB.Driver.dll")));

            var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            });
            // The server name comes first, then the answers 1 and 0 and three empty lines for
            // later prompts. Closing the input gives end of file if the program asks for more.
            process.StandardInput.Write(_fixture.Servername + "\n1\n0\n\n\n");
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            // Reading all output before waiting keeps a full output pipe from stalling the child,
            // and the 60 second limit fails the test instead of hanging it.
            Assert.True(process.WaitForExit(60000));

            // dirA holds contacts 1 and 2, both merged into person id(1), so 2 of 2 are handled.
            // dirB holds 3 and 4, and only 4 is merged, so the count is 1 of 2.
            Assert.Contains("Annuaire dirA, contacts à traiter : 2 / 2", output);
            Assert.Contains("Annuaire dirB, contacts à traiter : 1 / 2", output);
            Assert.Contains("Tous les contacts ont été traités", output);
            // Each contact of the chosen company ends up as its own person with its internal keys
            // emptied.
            foreach (string guid in new[] { id(1), id(2), id(3), id(4) })
            {
                Assert.Equal(guid, get(guid).PersonGuid);
                Assert.Empty(get(guid).DirectoryInfos.InternalKeys);
            }
            // Contact 5 sits on a domain of the other company, so its person and key stay as they
            // were.
            Assert.Equal(id(1), get(id(5)).PersonGuid);
            Assert.Equal(new[] { "k4" }, get(id(5)).DirectoryInfos.InternalKeys);

            // The run is also expected to leave these four single-field indexes on the contacts
            // collection, and Subset allows others such as the one on _id.
            var indexes = _manager.getCollection<CContact>().Indexes.List().ToList().Select(u => u["name"].AsString);
            Assert.Subset(new HashSet<string>(indexes), new HashSet<string> { "DomainGuid_1", "DirectoryInfos.DirectoryGuid_1", "PersonGuid_1", "Emails.Value_1" });
        }

        [Fact]
        public void UnMergeContactReportsAnUnknownGuid()
        {
            // An unknown Guid gives a failed result whose message names that Guid, not an
            // exception.
            var result = _manager.UnMergeContact("unknown", null);
            Assert.False(result.Ok);
            Assert.Contains("unknown", result.ErrorMessage);
        }

        [Fact]
        public void UnMergeContactGivesTheMergedContactsOfTheEmailTheirOwnPerson()
        {
            add(id(6), id(6), id(21), "dirP", "p@a.fr", "k");
            add(id(7), id(6), id(21), "dirQ", "p@a.fr");
            add(id(8), id(6), id(21), "dirQ", "other@a.fr");

            Assert.True(_manager.UnMergeContact(id(6), "p@a.fr").Ok);
            Assert.Equal(new[] { id(6), id(7), id(6) }, new[] { id(6), id(7), id(8) }.Select(u => get(u).PersonGuid));
            Assert.Empty(get(id(6)).DirectoryInfos.InternalKeys);
        }

        [Fact]
        public void GetAllDirectoriesGuidsLeavesOutUserImportsOnlyWhenAsked()
        {
            // The contact with IsUser set brings the directory "users". Passing true is expected
            // to leave it out, while false includes it in an order the test does not assume.
            _manager.Save(new CContact { Guid = id(9), DomainGuid = id(20), IsUser = true, DirectoryInfos = new CDirectoryInfos { DirectoryGuid = "users" } });
            add(id(10), id(10), id(20), "dirV", null);
            add(id(11), id(11), id(20), "dirV", null);
            var domains = new[] { new CDomain { Guid = id(20) } };

            Assert.Equal(new[] { "dirV", "users" }, _manager.GetAllDirectoriesGuids(domains, false).OrderBy(u => u));
            Assert.Equal(new[] { "dirV" }, _manager.GetAllDirectoriesGuids(domains, true));
        }

        [Fact]
        public void ChooseRefusesANumberThatIsNotListed()
        {
            var reader = Console.In;
            var writer = Console.Out;
            var output = new StringWriter();
            try
            {
                _manager.Save(new CDomain { Guid = id(18), Name = "e1.fr", CompanyGuid = id(17) });
                _manager.Save(new CDomain { Guid = id(19), Name = "e2.fr", CompanyGuid = id(17) });
                // The answer 3 (only two domains are listed) and the answer x are both refused
                // before 2 picks e2.fr. Console is process-wide, so it is restored in the finally
                // block.
                Console.SetIn(new StringReader("3\nx\n2\n"));
                Console.SetOut(output);
                var domains = CDbCmd.ChooseDomain(_manager, new[] { new CCompany { Guid = id(17) } });
                Assert.Equal(id(19), Assert.Single(domains).Guid);
            }
            finally
            {
                Console.SetIn(reader);
                Console.SetOut(writer);
            }
            Assert.Contains("2 - e2.fr", output.ToString());
            // Splitting on the message and subtracting one counts how often it appears, which is
            // once for each of the two refused answers.
            Assert.Equal(2, output.ToString().Split(new[] { "Choix invalide" }, StringSplitOptions.None).Length - 1);
        }
    }
}
