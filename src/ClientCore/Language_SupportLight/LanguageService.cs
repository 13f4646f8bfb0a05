/*
 * Loads localized strings from file-based .resources files in a folder beside the executing
 * assembly, and serves them under one process-wide culture. init runs once. It scans that folder
 * and reads the LanguageCode and LanguageName entries of each file into a table mapping code to
 * name. It then picks English if listed, otherwise the language of the default resource file. Each
 * GetString call first copies the chosen culture onto the calling thread, so the ResourceManager
 * resolves the matching file, then turns literal escaped newlines into real line breaks. Until
 * init has run, GetString returns empty text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;

using log4net;

namespace PELDEBEX.Client.Language {
    /// <summary>
    /// 語系資料服務。
    /// </summary>
    public class LanguageService {
        /// <summary>
        /// Overwritten by init. The part before the first dot becomes the resource base name, and
        /// the whole name is matched case-insensitively against scanned file names to find the
        /// default language.
        /// </summary>
        private static string DefaultResouceFile = "StringResources.Resources";
        public static readonly int LabelSpace = 2; //標籤分隔空格數量
        private static readonly object m_lockObj = new object();
        /// <summary>
        /// Set by loadLanguages from the file whose name equals DefaultResouceFile; init falls back
        /// to it when no English entry exists.
        /// </summary>
        public static string DefaultLanguageCode;
        public static string DefaultLanguageName;
        /// <summary>
        /// Null until init picks a language; while null, setCluture(Thread) leaves threads
        /// untouched.
        /// </summary>
        public static CultureInfo m_currentCulture;

        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static bool m_enabled;
        private static bool m_ifInitialized;
        /// <summary>
        /// Maps language code to display name; for a repeated code the first file read wins.
        /// </summary>
        private static Hashtable m_LanguageTable;
        private static ResourceManager m_resourceManager;
        private static string m_resourcePath;


        /// <summary>
        /// Builds its array from the table's values, so the order follows Hashtable enumeration;
        /// the table exists only after init.
        /// </summary>
        public static string[] Languages {
            get {
                var _names = new ArrayList();
                IDictionaryEnumerator _it = m_LanguageTable.GetEnumerator();
                while(_it.MoveNext()) _names.Add(_it.Value);
                return (string[]) _names.ToArray(typeof (string));
            }
        }


        public static bool Enabled {
            get { return m_enabled; }
        }


        /// <summary>
        /// 初始化語系資料服務。
        /// </summary>
        /// <param name="resourcefFile">相關字串(如 "StringResources.Resources")</param>
        /// <param name="resourceDir">相關Resource檔(如 "Resource")</param>
        public static void init(string resourcefFile, string resourceDir)
        {
            // Only the first call has any effect; later calls with other arguments are ignored.
            if(m_ifInitialized) return;
            //set default language resource.
            DefaultResouceFile = resourcefFile; 
            

            m_logger.Debug("LanguageService init()!");
            // For example, the assembly folder, a separator and "Resource" give the folder holding
            // all *.resources files.
            m_resourcePath = String.Format("{0}{1}{2}", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), System.IO.Path.DirectorySeparatorChar, resourceDir);
            m_LanguageTable = new Hashtable();
            // "StringResources.Resources" gives the base name "StringResources"; the argument must
            // contain a dot, or Substring receives a length of -1.
            m_resourceManager = ResourceManager.CreateFileBasedResourceManager(DefaultResouceFile.Substring(0, DefaultResouceFile.IndexOf('.')), m_resourcePath, null);
            string[] _files = Directory.GetFiles(m_resourcePath, "*.resources");
            loadLanguages(_files);
            // English is preferred over the default file's language; if several codes map to
            // "English", the last one enumerated sets the culture.
            foreach (string _name in Languages)
            {
                if(_name == "English"){
                    string _code = getCodeByName(_name);
                    setCluture(_code);
                    m_enabled = true;
                }
            }
            if(!m_enabled)
            {
                if(DefaultLanguageCode!=null){
                    m_enabled = true;
                    setCluture(DefaultLanguageCode);
                }
            }
            m_ifInitialized = true;
        }


        private static void loadLanguages(IEnumerable<string> files)
        {
            foreach (string _file in files)
            {
                // Each file is read only until both language entries are found.
                var _rr = new ResourceReader(_file);
                IDictionaryEnumerator _it = _rr.GetEnumerator();
                string _languageCode =null;
                string _languageName =null;
                while(_it.MoveNext())
                {
                    if((String)_it.Key == "LanguageCode") _languageCode = (String)_it.Value;
                    if((String)_it.Key == "LanguageName") _languageName = (String)_it.Value;
                    // A file lacking either entry never reaches here, so it adds no language and
                    // cannot become the default.
                    if(_languageCode!=null && _languageName!=null)
                    {
                        if(!m_LanguageTable.Contains(_languageCode)) 
                            m_LanguageTable[_languageCode] = _languageName;
                        m_logger.Debug(System.IO.Path.GetFileName(_file).ToLower());
                        // Compares file names only, ignoring case, so the default file can be in
                        // any scanned folder path form.
                        if(System.IO.Path.GetFileName(_file).ToLower()==DefaultResouceFile.ToLower())
                        {
                            DefaultLanguageName = _languageName;
                            DefaultLanguageCode = _languageCode;
                        }
                        break;
                    }
                }
                _rr.Close();
            }
        }


        /// <summary>
        /// Linear reverse lookup over the table; returns null when no display name matches.
        /// </summary>
        private static string getCodeByName(string name)
        {
            IDictionaryEnumerator _it = m_LanguageTable.GetEnumerator();
            while(_it.MoveNext())
            {
                if((String)_it.Value == name) return (String)_it.Key;
            }
            return null;
        }


        /// <summary>
        /// The CultureInfo constructor throws for a code it does not recognise, so an unusual
        /// LanguageCode value fails init here.
        /// </summary>
        private static void setCluture(string code)
        {
            m_currentCulture = new CultureInfo(code);
            Thread.CurrentThread.CurrentCulture = m_currentCulture; 
            Thread.CurrentThread.CurrentUICulture = m_currentCulture; 
        }


        public static void setCluture(Thread thread)
        {
            //set thread cluture
            if(m_currentCulture!=null){
                // Reassigns only when either thread culture differs from the stored one.
                if(thread.CurrentCulture != m_currentCulture ||
                   thread.CurrentUICulture != m_currentCulture)
                {
                    thread.CurrentCulture = m_currentCulture;
                    thread.CurrentUICulture = m_currentCulture;
                }
            }
        }


        /// <summary>
        /// 取得字串。
        /// </summary>
        public static string GetString(string key)
        {
            if(m_resourceManager == null)  return string.Empty; //No resources 
            string _result = string.Empty;
            bool _locked = false;
            try
            {
                // The ref flag lets the finally block release the lock only if it was actually
                // taken.
                Monitor.Enter(m_lockObj, ref _locked); //MUTEX LOCK 

                try
                {
                   
                    // ResourceManager.GetString without a culture argument uses the thread's UI
                    // culture, so this must run before the lookup.
                    setCluture(Thread.CurrentThread);
                    _result = m_resourceManager.GetString(key);
                }
                catch (Exception e)
                {
                    // A failed lookup is only logged; the result stays empty.
                    m_logger.Debug("Failed to get string", e);
                }

                if(_result == null) m_logger.DebugFormat("Undefined key found : {0}", key);
                else 
                {
                    // "\\r\\n" must be replaced first; otherwise the "\\n" pass would leave a
                    // literal backslash-r before each new line. For example, a\r\nb typed
                    // literally becomes a, NewLine, b.
                    _result = _result.Replace("\\r\\n", Environment.NewLine);
                    _result = _result.Replace("\\n", Environment.NewLine);

                }
            }
            finally
            {
                if (_locked) Monitor.Exit(m_lockObj); //MUTEX UNLOCK 
            }

            // A missing key gives an empty string, never null.
            return _result ?? string.Empty; 
        }//getString()


        /// <summary>
        /// Gets the string format string from language resource file and arguments to String.Format() to return a formatted string.
        /// </summary>
        /// <param name="args">String which will be filled into formatting places in format specification</param>
        public static String GetString(String format, params object[] args)
        {
            if(m_resourceManager == null) return string.Empty; //No resources 
            setCluture(Thread.CurrentThread);
            // Unlike the single-key overload, this takes no lock and catches nothing, so lookup
            // errors, or a FormatException from String.Format, reach the caller.
            String _formatSpec = m_resourceManager.GetString(format);

            if(_formatSpec == null) m_logger.DebugFormat("Undefined key found : {0}", format);
            else _formatSpec = _formatSpec.Replace("\\r\\n", Environment.NewLine).Replace("\\n", Environment.NewLine);

            // An unknown key returns empty text and the arguments are ignored.
            return _formatSpec == null ? string.Empty : String.Format(_formatSpec, args);
        }
    }//class
}//namespace
