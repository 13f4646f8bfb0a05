/*
 * Checks LanguageService against real .resources files written under the test output folder. The
 * static constructor writes a default file and an English file, then calls init once, so every
 * test in the class shares that state. The last test needs a folder without English. It loads a
 * separate copy of the library into a collectible AssemblyLoadContext, whose static fields start
 * apart from the copy already initialised here.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.Loader;
using System.Threading;

using Xunit;

namespace PELDEBEX.Client.Language.Tests {
    /// <summary>
    /// 語系資料服務測試: language files written beside the assemblies, then init() once.
    /// </summary>
    public class LanguageServiceTests {
        static LanguageServiceTests()
        {
            // The doubled backslashes store a literal backslash followed by r or n, not control
            // characters. The English file has no Lines entry, so a lookup of Lines while English
            // is chosen must come from this default file.
            writeResources("WithEnglish", "StringResources.resources", "LanguageCode", "zh-TW", "LanguageName", "繁體中文",
                           "Hello", "你好", "Welcome", "歡迎，{0}！", "Lines", "a\\r\\nb\\nc");
            writeResources("WithEnglish", "StringResources.en.resources", "LanguageCode", "en", "LanguageName", "English",
                           "Hello", "Hello", "Welcome", "Welcome,\\n{0}!");
            LanguageService.init("StringResources.Resources", "WithEnglish");
        }


        //writes key/value pairs into dir/file under the test's output folder
        private static void writeResources(string dir, string file, params string[] pairs)
        {
            string _dir = Path.Combine(AppContext.BaseDirectory, dir);
            Directory.CreateDirectory(_dir);
            using(var _writer = new ResourceWriter(Path.Combine(_dir, file)))
            {
                // Strings are taken two at a time as key then value, so callers pass an even
                // count. Leaving the using block disposes the writer, which writes the file.
                for(int i = 0; i < pairs.Length; i += 2) _writer.AddResource(pairs[i], pairs[i + 1]);
            }
        }


        [Fact]
        public void InitChoosesEnglishAndListsBothLanguages()
        {
            string[] _names = LanguageService.Languages;
            // Sorting with an ordinal comparer makes the check independent of the order Languages
            // returns and of the current culture.
            Array.Sort(_names, StringComparer.Ordinal);
            Assert.Equal(new[] { "English", "繁體中文" }, _names);
            Assert.True(LanguageService.Enabled);
            // English is chosen because its file exists, even though the default file declares
            // zh-TW.
            Assert.Equal("en", LanguageService.m_currentCulture.Name);
        }


        [Fact]
        public void GetStringFallsBackToDefaultFileAndTurnsNewLines()
        {
            Assert.Equal("Hello", LanguageService.GetString("Hello"));
            // The stored text a\r\nb\nc expects both escape forms to become Environment.NewLine,
            // giving three lines.
            Assert.Equal("a" + Environment.NewLine + "b" + Environment.NewLine + "c", LanguageService.GetString("Lines"));
            // An unknown key yields an empty string, not null or an exception.
            Assert.Equal(string.Empty, LanguageService.GetString("NoSuchKey"));
        }


        [Fact]
        public void GetStringFormatFillsArgumentsInChosenLanguage()
        {
            string _result = null;
            var _worker = new Thread(() => {
                //a thread of another culture, not set by the service
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("fr-FR");
                _result = LanguageService.GetString("Welcome", "Alice");
            });
            _worker.Start();
            _worker.Join();
            // The worker's fr-FR culture is ignored. The result uses the culture chosen by init,
            // turns the stored \n into a new line and fills {0}.
            Assert.Equal("Welcome," + Environment.NewLine + "Alice!", _result);
        }


        [Fact]
        public void SetClutureGivesWorkerThreadTheChosenCulture()
        {
            string _culture = null;
            var _worker = new Thread(() => {
                //start from another culture, so the call has something to change
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("fr-FR");
                LanguageService.setCluture(Thread.CurrentThread);
                _culture = Thread.CurrentThread.CurrentUICulture.Name;
            });
            _worker.Start();
            _worker.Join();
            // The worker's fr-FR is replaced by en, the culture init chose.
            Assert.Equal("en", _culture);
        }


        [Fact]
        public void WithoutEnglishInitChoosesDefaultLanguageAndGetStringBeforeInitIsEmpty()
        {
            // With no English file, init is expected to fall back to the default file's language,
            // so Hello reads Hallo rather than Bonjour.
            writeResources("WithoutEnglish", "StringResources.resources", "LanguageCode", "de", "LanguageName", "Deutsch", "Hello", "Hallo");
            writeResources("WithoutEnglish", "StringResources.fr.resources", "LanguageCode", "fr", "LanguageName", "Français", "Hello", "Bonjour");

            //a second copy of the library, with statics of its own
            var _context = new AssemblyLoadContext("WithoutEnglish", true);
            Type _service = _context.LoadFromAssemblyPath(typeof(LanguageService).Assembly.Location)
                                    .GetType(typeof(LanguageService).FullName);
            MethodInfo _getString = _service.GetMethod("GetString", new[] { typeof(string) });

            // On the fresh copy, a lookup before init returns an empty string.
            Assert.Equal(string.Empty, _getString.Invoke(null, new object[] { "Hello" }));
            _service.GetMethod("init").Invoke(null, new object[] { "StringResources.Resources", "WithoutEnglish" });
            Assert.True((bool) _service.GetProperty("Enabled").GetValue(null));
            Assert.Equal("Hallo", _getString.Invoke(null, new object[] { "Hello" }));
            // Unload is allowed only because the context was created with isCollectible set to
            // true.
            _context.Unload();
        }
    }//class
}//namespace
