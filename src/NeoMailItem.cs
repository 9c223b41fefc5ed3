/*
 * Holds an email's fields as read from JSON and copies them into a new Outlook mail item.
 * CreateNeoMailItem fills properties whose JSON names match, and ToOfficeMailItem starts or
 * attaches to Outlook through COM to create a draft.
 */
using System;
using System.Web.Script.Serialization;

namespace NeoOutlookLib
{
    public class NeoMailItem
    {
        public string To { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public bool IsHTML { get; set; }

        public static NeoMailItem CreateNeoMailItem(string mailStr)
        {
            NeoMailItem nMail = null;
            try
            {
                JavaScriptSerializer jScript = new JavaScriptSerializer();
                nMail = jScript.Deserialize<NeoMailItem>(mailStr);
            }
            catch (Exception ex)
            {
                // Malformed input logs the error with the full input text and returns null.
                Console.WriteLine(string.Format("Error desirializing string:{0} to object. Exception message:{1}", mailStr, ex.Message));
            }

            return nMail;
        }

        public Microsoft.Office.Interop.Outlook.MailItem ToOfficeMailItem()
        {
            var outlookApp = new Microsoft.Office.Interop.Outlook.Application();
            Microsoft.Office.Interop.Outlook.MailItem res = (Microsoft.Office.Interop.Outlook.MailItem)outlookApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
            res.Subject = Subject;
            // IsHTML picks which single body is copied; the other body property is ignored.
            if (IsHTML)
            {
                res.HTMLBody = HTMLBody;
            }
            else
            {
                res.Body = this.Body;
            }
            res.To = To;

            return res;
        }
    }
}
