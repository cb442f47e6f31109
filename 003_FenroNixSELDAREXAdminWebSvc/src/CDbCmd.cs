/*
 * Asks, in French on the console, for a MongoDB server name, then for companies, then for domains
 * of the chosen companies. Each choice takes one item by number or all of them at once.
 * ChooseDomain needs the companies that ChooseCompany returned. Indexation then creates the
 * contact indexes and counts, for each directory GUID the caller passes, its contacts in the
 * chosen domains.
 */
using System;
using System.IO;
using System.Linq;
using MongoDB.Driver;
using DorsaLix;

namespace FenroNix
{
    /// <summary>
    /// The questions and the indexation of the console programs.
    /// </summary>
    public class CDbCmd
    {
        public static string ChooseServername()
        {
            Console.Write("Serveur MongoDB (host ou host:port) [localhost] : ");
            string servername = Console.ReadLine();
            return string.IsNullOrWhiteSpace(servername) ? "localhost" : servername.Trim();
        }

        public static CCompany[] ChooseCompany(CDbManager manager)
        {
            var companies = manager.Queryable<CCompany>().ToArray();
            return choose("Sociétés", companies, u => u.Name);
        }

        public static CDomain[] ChooseDomain(CDbManager manager, CCompany[] companies)
        {
            string[] companyGuids = companies.Select(u => u.Guid).ToArray();
            // Contains over the local array becomes an $in filter run on the server; an empty
            // company array yields no domains.
            var domains = manager.Queryable<CDomain>().Where(u => companyGuids.Contains(u.CompanyGuid)).ToArray();
            return choose("Domaines", domains, u => u.Name);
        }

        /// <summary>
        /// Lists the items numbered from 1 and asks for one of them, or 0 for all, until the answer
        /// is one of these numbers.
        /// </summary>
        private static T[] choose<T>(string title, T[] items, Func<T, string> name)
        {
            Console.WriteLine();
            Console.WriteLine(title + " :");
            Console.WriteLine("0 - Tous");
            for (int i = 0; i < items.Length; i++)
                Console.WriteLine((i + 1) + " - " + name(items[i]));

            while (true)
            {
                Console.Write("Votre choix : ");
                string answer = Console.ReadLine();
                // ReadLine returns null at the end of input, so a closed input would otherwise
                // loop here forever.
                if (answer == null)
                    throw new EndOfStreamException("Aucun choix");

                // With three items, "2" returns an array holding only items[1], "0" returns all
                // three, and "4" or "x" is refused and asked again.
                if (int.TryParse(answer.Trim(), out int choice) && choice >= 0 && choice <= items.Length)
                    return choice == 0 ? items : new T[] { items[choice - 1] };

                Console.WriteLine("Choix invalide : " + answer);
            }
        }

        /// <summary>
        /// Builds the contact indexes the split and the queries filter on, then prints the number
        /// of contacts of each directory in the domains.
        /// </summary>
        public static void Indexation(CDbManager manager, string servername, string[] directoryGuids, CDomain[] domains)
        {
            Console.WriteLine();
            Console.WriteLine("Indexation des contacts sur " + servername + "...");

            var collection = manager.getCollection<CContact>();
            var keys = Builders<CContact>.IndexKeys;
            // An identical existing index is left as it is, so this can run again. Emails.Value is
            // given as a string path because it reaches into the elements of the Emails list.
            collection.Indexes.CreateMany(new[]
            {
                new CreateIndexModel<CContact>(keys.Ascending(u => u.DomainGuid)),
                new CreateIndexModel<CContact>(keys.Ascending(u => u.DirectoryInfos.DirectoryGuid)),
                new CreateIndexModel<CContact>(keys.Ascending(u => u.PersonGuid)),
                new CreateIndexModel<CContact>(keys.Ascending("Emails.Value"))
            });

            string[] domainGuids = domains.Select(u => u.Guid).ToArray();
            foreach (string dirguid in directoryGuids)
            {
                // Runs one count query per directory, limited to the chosen domains; a directory
                // with no contacts there prints 0.
                int count = manager.Queryable<CContact>().Count(u => u.DirectoryInfos.DirectoryGuid == dirguid && domainGuids.Contains(u.DomainGuid));
                Console.WriteLine("Annuaire " + dirguid + " : " + count + " contacts indexés");
            }
        }
    }
}
