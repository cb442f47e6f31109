/*
 * Interactive console tool that reverses contact merges in chosen domains. It restores the config
 * from an embedded resource if absent, lets the user pick server, companies and domains through
 * FenroNix.CDbCmd, and lists those domains' directories. Each directory's contacts are scanned in
 * turn, qualifying ones queued in _result and the directory recorded in _resetEvent; the queue is
 * then drained through UnMergeContact with on-screen progress, and indexation runs over the
 * recorded directories.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using DorsaLix;

namespace QuariTro
{
    class Program
    {
        private static string _servername = "localhost";
        /// <summary>
        /// Pairs of contact Guid and first email value, or null when the contact has none; filled
        /// by AddToUnMergeContactsOfDir, drained by UnMergeContactsOfDir.
        /// </summary>
        private static ConcurrentQueue<Tuple<string, string>> _result = new ConcurrentQueue<Tuple<string, string>>();
        /// <summary>
        /// Keys are directories that queued at least one contact; the value turns true once that
        /// directory's scan ends. Main reads only its count and keys.
        /// </summary>
        private static ConcurrentDictionary<string, bool> _resetEvent = new ConcurrentDictionary<string, bool>();

        protected static int origRow;
        protected static int origCol;

        private static FenroNix.CDbManager _manager;


        static void Main(string[] args)
        {
            try
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("******************************************");
                Console.WriteLine("* /!\\  défusion des contacts SELDAREX v5  /!\\ *");
                Console.WriteLine("******************************************");
                Console.ForegroundColor = ConsoleColor.White;

                Console.WriteLine();

                string curPath = AppDomain.CurrentDomain.BaseDirectory;
                // The path is the executable's friendly name plus ".config" in the base directory;
                // an existing file is left untouched.
                string currentConfigPath = System.IO.Path.Combine(curPath, AppDomain.CurrentDomain.FriendlyName + ".config");

                if (!System.IO.File.Exists(currentConfigPath))
                {
                    System.IO.File.WriteAllBytes(currentConfigPath, ResourceReadAllBytes("App.config"));
                }

                _servername = FenroNix.CDbCmd.ChooseServername();
                _manager = new FenroNix.CDbManager(_servername);

                var companies = FenroNix.CDbCmd.ChooseCompany(_manager);
                var domains = FenroNix.CDbCmd.ChooseDomain(_manager, companies);

                Console.WriteLine();
                Console.WriteLine("Appuyez sur une touche pour commencer la défusion des contacts.");

                Console.ReadKey();
                Console.WriteLine();
                Console.Write("Initialisation... ");


                var AllDirGuids = _manager.GetAllDirectoriesGuids(domains, false);
                // With no directories nothing is processed and control falls through to the
                // closing prompt.
                if(AllDirGuids.Length > 0)
                {
                    Console.WriteLine("Ok");

                    foreach (string dirguid in AllDirGuids)
                    {
                        // Each call waits on its own task, so directories are scanned one after
                        // another, never in parallel.
                        AddToUnMergeContactsOfDir(dirguid);
                    }

                    Console.WriteLine();

                    var cptS = _resetEvent.Count;
                    programLog(cptS + " annuaires à traiter");

                    if (_resetEvent.Count > 0)
                    {
                        UnMergeContactsOfDir();
                        // Runs only after the whole queue is drained, over just the directories
                        // that queued contacts.
                        FenroNix.CDbCmd.Indexation(_manager, _servername, _resetEvent.Select(u => u.Key).ToArray(), domains);
                    }
                }


            }
            catch (Exception Ex)
            {
                // Any setup or processing failure is reported here and the program still reaches
                // the closing prompt.
                programLog("Erreur n1 : " + Ex.Message);
            }

            Console.WriteLine("");

            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("Relancer les synchronisations de tous les imports utilisateurs ainsi que de tous les annuaires pour fusion à nouveau les contacts.");

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("Appuyer sur une touche pour quitter.");
            Console.ReadLine();
        }

        /// <summary>
        /// Where and Select are deferred, so the query only runs inside the task, once for Count()
        /// and again for ToArray(). Blank directory Guids are ignored.
        /// </summary>
        public static void AddToUnMergeContactsOfDir(string dirguid)
        {
            if (!string.IsNullOrWhiteSpace(dirguid))
            {
                var resultGuid = _manager.Queryable<CContact>()
                             .Where(u => u.DirectoryInfos.DirectoryGuid == dirguid)
                             .Select(u => new { u.Guid, u.PersonGuid, u.Emails, u.DirectoryInfos.InternalKeys });


                Task.Factory.StartNew(() =>
                {
                    int cptS = 0;
                    int cptTotal = 0;

                    try
                    {
                        if (resultGuid != null && resultGuid.Count() > 0)
                        {
                            foreach (var GuidRes in resultGuid.ToArray())
                            {
                                Tuple<string, string> tuple = null;

                                // Order of checks: a contact with emails is queued with its first
                                // email; otherwise one with internal keys, or whose Guid differs
                                // from its PersonGuid, is queued with null; any other is only
                                // counted. One emailed, one keys-only and one plain contact log "2
                                // / 3".
                                if (GuidRes.Emails != null && GuidRes.Emails.Count > 0)
                                {
                                    tuple = new Tuple<string, string>(GuidRes.Guid, GuidRes.Emails[0].Value);
                                }
                                else if (GuidRes.InternalKeys != null && GuidRes.InternalKeys.Count > 0)
                                {
                                    tuple = new Tuple<string, string>(GuidRes.Guid, null);
                                }
                                else if(GuidRes.Guid != GuidRes.PersonGuid)
                                {
                                    tuple = new Tuple<string, string>(GuidRes.Guid, null);
                                }

                                if (tuple != null)
                                {
                                    // Registered with false on the first qualifying contact, so
                                    // directories without one never enter _resetEvent.
                                    if (cptS == 0)
                                    {
                                        _resetEvent.TryAdd(dirguid, false);
                                    }

                                    _result.Enqueue(tuple);
                                    cptS++;
                                    cptTotal++;
                                }
                                else
                                {
                                    cptTotal++;
                                }
                            }
                        }
                    }
                    catch (Exception E)
                    {
                        // A failure mid-scan is logged for this directory alone; contacts already
                        // queued stay queued and the next directory still runs.
                        programLog("Erreur annuaire " + dirguid + " : " + E.Message);
                    }

                    if (cptS > 0)
                    {
                        _resetEvent.TryUpdate(dirguid, true, false);
                    }

                    programLog("Annuaire " + dirguid + ", contacts à traiter : " + cptS + " / " + cptTotal + " contacts listés");
                }).Wait();
            }
        }



        /// <summary>
        /// cptS starts at the queue size and drops only on a successful unmerge, so failed results
        /// and exceptions leave it above zero and are reported as remaining.
        /// </summary>
        public static void UnMergeContactsOfDir()
        {
            Task.Factory.StartNew(() =>
            {
                // Dequeue sequentially.
                int cptS = _result.Count();
                int cptTemp = cptS;
                int origTotalCount = cptS;

                programLog(cptS + " contacts à traiter");

                Console.WriteLine();
                Console.Write("Traitement en cours : ");

                origRow = Console.CursorTop;
                origCol = Console.CursorLeft;

                while (_result.TryDequeue(out var tuple))
                {
                    try
                    {
                        if (_manager.UnMergeContact(tuple.Item1, tuple.Item2).Ok)
                        {
                            cptS--;
                        }

                        // Redrawn every 100 successes: with 1000 queued, after 100 successes cptS
                        // is 900 and round(1 - 900/1000, 2) * 100 shows 10%; origTotalCount is at
                        // least 100 here, so no zero division.
                        if (cptTemp - cptS == 100)
                        {
                            cptTemp = cptS;

                            WriteAt(Math.Round(1.0 - (cptTemp * 1.0 / (origTotalCount * 1.0)), 2) * 100.0 + "%", 0, 0);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // An exception on one contact prints its details and the loop moves on to
                        // the next.
                        Console.WriteLine(Ex.Message + "\r\n" + Ex.StackTrace + "\r\n" + Ex.Source);
                    }
                }

                if (cptS <= 0)
                {
                    WriteAt("Tous les contacts ont été traités", 0, 0);
                }
                else
                {
                    WriteAt(cptS + " contacts restent à traiter", 0, 0);
                }
            }).Wait();

            Console.WriteLine();
        }

        /// <summary>
        /// Writes at an offset from the cursor origin saved before the loop, so each progress
        /// update overwrites the last; an out-of-range position clears the console and prints the
        /// message instead.
        /// </summary>
        protected static void WriteAt(string s, int x, int y)
        {
            try
            {
                Console.SetCursorPosition(origCol + x, origRow + y);
                Console.Write(s);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Console.Clear();
                Console.WriteLine(e.Message);
            }
        }

        private static void programLog(string log)
        {
            Console.WriteLine(log);
        }



        #region Costura1fody

        private static System.IO.Stream GetResourceStream(String resName)
        {
            // Manifest resource names carry this root namespace prefix, e.g.
            // "QuariTro.App.config".
            String rootName = "QuariTro.";
            return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(rootName + resName);
        }

        /// <summary>
        /// Reads the whole embedded resource in one call sized by its stream Length.
        /// </summary>
        private static byte[] ResourceReadAllBytes(String resourceName)
        {
            using (System.IO.Stream fileStream = GetResourceStream(resourceName))
            using (System.IO.BinaryReader sr = new System.IO.BinaryReader(fileStream))
                return sr.ReadBytes((Int32)fileStream.Length);
        }
        #endregion
    }
}
