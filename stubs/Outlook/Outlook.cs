// Stand-in for Outlook's interop assembly: Outlook is a host program these machines lack.
// Display() shows the mail by writing it to standard output. On Windows the real Outlook interop takes its place.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public class Application
    {
        public object CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    public class MailItem
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }

        public void Display()
        {
            Console.WriteLine(string.Format("To: {0}\nSubject: {1}\n{2}", To, Subject, HTMLBody ?? Body));
        }
    }
}
