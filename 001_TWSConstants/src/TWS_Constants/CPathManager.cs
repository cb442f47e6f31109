/*
 * Locates the product's folders by walking up from the application's base directory, and reads the
 * variant, version and build from version.xml in the config folder. Every getter goes through
 * searchFolder, which tries three candidate layouts at each directory level and recurses to the
 * parent until it finds the folder or reaches the root, where it throws CTwsException. The
 * version.xml readers swallow every error, including a missing config folder, and return a fixed
 * default instead.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using DaldaTor;

namespace TWS_Constants
{
    public class CPathManager
    {
        /// <summary>
        /// Resolves the Config folder location.
        /// </summary>
        /// <returns></returns>
        public static string GetConfigPath()
        {
            string mPath = searchFolder(null, "tws_config");
            return mPath;
        }

        public static ETwsVariant GetVariant()
        {
            // This default is kept when version.xml is missing or unreadable, has no variant
            // element, or holds a value that matches neither case below.
            ETwsVariant mEnum = ETwsVariant.TWS;

            try
            {
                string mBasePath = CPathManager.GetConfigPath();
                string s = string.Format("{0}{1}version.xml", mBasePath, Path.DirectorySeparatorChar);


                XDocument mXml = XDocument.Load(s);
                // If the variant element is missing, Element returns null, so Value throws and the
                // catch keeps the default.
                string sVariant = mXml.Root.Element("variant").Value;

                if (!string.IsNullOrWhiteSpace(sVariant))
                {

                    // Matching ignores case, e.g. "Welralin" gives TWP; any other text leaves TWS.
                    switch (sVariant.ToLower())
                    {
                        case "welralin":
                            mEnum = ETwsVariant.TWP;
                            break;
                        case "telvirex":
                            mEnum = ETwsVariant.TWS;
                            break;
                    }
                }

            }
            catch { }

            return mEnum;
        }

        /// <summary>
        /// get tws version from config/version.xml
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            // This fallback is returned when the config folder or version.xml cannot be found or
            // read, or when the global element is missing.
            string mVersion = "4.1";

            try
            {
                string mBasePath = CPathManager.GetConfigPath();
                string s = string.Format("{0}{1}version.xml", mBasePath, Path.DirectorySeparatorChar);
                XDocument mXml = XDocument.Load(s);
                mVersion = mXml.Root.Element("global").Value;

            }
            catch { }

            return mVersion;
        }

        /// <summary>
        /// get tws build version from config/version.xml
        /// </summary>
        /// <returns></returns>
        public static string GetBuildVersion()
        {
            // An empty result signals that no build value could be read.
            string mVersion = "";

            try
            {
                string mBasePath = CPathManager.GetConfigPath();
                string s = string.Format("{0}{1}version.xml", mBasePath, Path.DirectorySeparatorChar);
                XDocument mXml = XDocument.Load(s);
                mVersion = mXml.Root.Element("build").Value;

            }
            catch { }

            return mVersion;
        }

        /// <summary>
        /// get data location
        /// </summary>
        /// <returns></returns>
        public static string GetDataPath()
        {
            string mPath = searchFolder(null, "tws_data");
            return mPath;               
        }

        /// <summary>
        /// get services location
        /// </summary>
        /// <returns></returns>
        public static string GetServicesPath()
        {
            string mPath = searchFolder(null,"tws_services");

            return mPath;    
        }

        /// <summary>
        /// Resolves the generic bassepath folder location
        /// </summary>
        /// <returns></returns>
        public static string GetBasePath()
        {
            string mPath = searchFolder(null,"TWS_Common");

            // The base path is the parent of whichever TWS_Common was found, e.g.
            // /opt/app/TWS_Web/TWS_Common gives /opt/app/TWS_Web.
            string mBasePath = new DirectoryInfo(mPath).Parent.FullName;
            return mBasePath;  
        }

        /// <summary>
        /// search recursive the folder in the base directory
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <param name="folder"></param>
        /// <returns>full combined base and folder path</returns>
        private static string searchFolder(string baseDirectory, string folder)
        {
            // A null base starts the search at the application's base directory; recursive calls
            // pass the parent explicitly.
            if (baseDirectory == null)
                baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            string pathTwsCommon = baseDirectory + Path.DirectorySeparatorChar + folder;
            string pathTwsWeb = baseDirectory + Path.DirectorySeparatorChar + "TWS_Web" + Path.DirectorySeparatorChar + folder;
            string pathTws = baseDirectory + Path.DirectorySeparatorChar + "TWS" + Path.DirectorySeparatorChar + "TWS_Web" + Path.DirectorySeparatorChar + folder;

            // Candidates are checked in this order at each level, e.g. for /opt/app/bin:
            // /opt/app/bin/tws_data, /opt/app/bin/TWS_Web/tws_data,
            // /opt/app/bin/TWS/TWS_Web/tws_data, then the same three under /opt/app.
            if (Directory.Exists(pathTwsCommon))
                return pathTwsCommon;
            else if (Directory.Exists(pathTwsWeb))
                return pathTwsWeb;
            else if (Directory.Exists(pathTws))
                return pathTws;
            else
            {
                var dir = Directory.GetParent(baseDirectory);
                if (dir == null)        //up to tree root, stop search
                {
                    // GetParent returns null only at the root, so this ends the recursion; callers
                    // outside a try block receive the exception.
                    throw new CTwsException("EXCEPTION : CPathManager -> Directory '" + folder + "' not found ");
                }
                return searchFolder(dir.FullName, folder);
            }
        }
    }
}
