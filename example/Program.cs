/*
 * Runs MailCreator on the first argument, prints the result, and exits 0 on success, 1 otherwise.
 */
using System;
using NeoOutlookLib;

namespace Example
{
    public class Program
    {
        public static int Main(string[] args)
        {
            bool ret = new MailCreator(args[0]).ParseAndExecute();
            Console.WriteLine(ret);
            return ret ? 0 : 1;
        }
    }
}
