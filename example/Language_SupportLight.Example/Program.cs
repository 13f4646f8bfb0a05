/*
 * Shows a client's use of LanguageService from a console. init takes a resource base name and a
 * folder, then the program prints the language list, the enabled flag and several lookups: a plain
 * one, one found only in the default file, a formatted one and an unknown key. A worker thread
 * then calls setCluture before its own formatted lookup. init comes first, and the tests show that
 * a lookup made before it returns an empty string.
 */
using System;
using System.Threading;

namespace PELDEBEX.Client.Language.Example {
    /// <summary>
    /// 語系資料服務範例: calls the service the way a client does.
    /// </summary>
    public class Program {
        public static void Main(string[] args)
        {
            LanguageService.init("StringResources.Resources", "Resource");
            Console.WriteLine("Languages: {0}", String.Join(", ", LanguageService.Languages));
            Console.WriteLine("Enabled: {0}", LanguageService.Enabled);
            Console.WriteLine("English: {0}", LanguageService.GetString("Hello"));
            Console.WriteLine("Default file only: {0}", LanguageService.GetString("Notice"));
            Console.WriteLine("Formatted: {0}", LanguageService.GetString("Welcome", "Alice"));
            Console.WriteLine("Unknown key: [{0}]", LanguageService.GetString("NoSuchKey"));

            //a worker thread sets its own culture
            var _worker = new Thread(() => {
                // A new thread starts without the culture chosen by the service, so setCluture
                // runs before the lookup. Join keeps Main from returning until the worker has
                // printed.
                LanguageService.setCluture(Thread.CurrentThread);
                Console.WriteLine("Worker culture: {0}", Thread.CurrentThread.CurrentUICulture.Name);
                Console.WriteLine("Worker formatted: {0}", LanguageService.GetString("Welcome", "Bob"));
            });
            _worker.Start();
            _worker.Join();
        }
    }//class
}//namespace
