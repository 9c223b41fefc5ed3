/*
 * Turns a custom-scheme URI into a draft email. ParseAndExecute reads a local JSON file named by
 * the URI's "path" query value and deserializes it into a NeoMailItem. The registry then picks the
 * route: if the mailto handler's ProgId mentions Outlook, the item opens through the Outlook
 * object model, falling back to a mailto link when no item is built; otherwise a mailto link is
 * launched.
 */
using Microsoft.Win32;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Web;

namespace NeoOutlookLib
{
    public class MailCreator
    {
        private static readonly string Win7OutlookRegKey = "HKEY_CURRENT_USER\\Software\\Clients\\Mail";
        private static readonly string Win10OutlookRegKey = "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\mailto\\UserChoice";

        public MailCreator(string uri)
        {
            this.URI = uri;
        }

        public string URI { get; set; }

        public bool ParseAndExecute()
        {
            bool ret = false;
            // The prefix match is case-sensitive and must start at index 0; any other URI returns
            // false untouched.
            if (URI.IndexOf("vidyomail://") == 0)
            {
                NameValueCollection values = ParseUri(URI);

                string json = GetJsonFromFile(values["path"]);
                NeoMailItem nItem = NeoMailItem.CreateNeoMailItem(json);

                if (IsMSOutlookDefault())
                {
                    ret = OpenMail(nItem);
                }
                else if (nItem != null)
                {
                    ret = SendUsingMailTo(nItem);
                }
            }

            return ret;
        }

        public static bool IsMSOutlookDefault()
        {
            // Starts true so a failed lookup counts as Outlook: a missing key makes GetValue
            // return null, ToString throws, and the catch keeps true. A key without a progid value
            // yields "none", giving false.
            bool ret = true;
            try
            {
                object keyValue = Microsoft.Win32.Registry.GetValue(Win10OutlookRegKey, "progid", "none");
                ret = keyValue.ToString().ToLower().Contains("outlook");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return ret;
        }

        public static bool IsWindows10()
        {
            RegistryKey localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            string productName = (string)localKey.GetValue("ProductName");
            localKey.Close();
            return productName.StartsWith("Windows 10");
        }

        public bool SendUsingMailTo(NeoMailItem neoMail)
        {
            // Returns true whatever Process.Start returns; OpenMailTo is the variant that checks.
            Process.Start(string.Format("mailto:{0}?subject={1}&body={2}", EncodeMailToValue(neoMail.To), EncodeMailToValue(neoMail.Subject), EncodeMailToValue(neoMail.Body)));
            return true;
        }

        private static string GetJsonFromFile(string path)
        {
            string ret = string.Empty;
            try
            {
                // ParseUri leaves values percent-encoded, so decoding happens here; GetFullPath
                // resolves relative paths against the current directory. Any failure, such as a
                // missing "path" key, leaves an empty string.
                path = HttpUtility.UrlDecode(path);
                string fullPath = Path.GetFullPath(path);
                if (IsLocalPath(fullPath))
                {
                    FileInfo file = new FileInfo(fullPath);
                    if (file.Exists)
                    {
                        ret = File.ReadAllText(fullPath);
                    }
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        private static bool IsLocalPath(string fullPath)
        {
            // Rejects UNC paths like \\server\share first, then drive letters that DriveInfo
            // reports as network drives.
            if (new Uri(fullPath).IsUnc)
            {
                return false;
            }

            string root = Path.GetPathRoot(fullPath);
            return !string.IsNullOrEmpty(root) && new DriveInfo(root).DriveType != DriveType.Network;
        }

        private static NameValueCollection ParseUri(string uriParam)
        {
            NameValueCollection ret = new NameValueCollection();
            try
            {
                // Text before '?' becomes "Action"; the rest is split on '&' and '='. Add
                // accumulates duplicate keys, which the indexer returns comma-joined. With no '?',
                // or a pair lacking '=', an exception stops parsing and keeps what was already
                // added.
                string uri = uriParam.Substring("vidyomail://".Length);
                var vals = uri.Split('?');
                ret["Action"] = vals[0];
                var keyVals = vals[1].Split('&');
                foreach (var item in keyVals)
                {
                    var val = item.Split('=');
                    ret.Add(val[0], val[1]);
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine(string.Format("Parsing failed, error: {0}", ex.Message));
            }

            return ret;
        }

        //using Outlook object model
        public bool OpenMail(NeoMailItem mailItem)
        {
            bool ret = false;
            try
            {
                Microsoft.Office.Interop.Outlook.MailItem item = mailItem.ToOfficeMailItem();

                if (item != null)
                {
                    // Display opens the draft for editing rather than sending it. COM exceptions
                    // end in false without trying mailto.
                    item.Display();
                    ret = true;
                }
                else
                {
                    ret = OpenMailTo(mailItem);
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        public bool OpenMailTo(NeoMailItem mailItem)
        {
            bool ret = false;

            Process mailProcess = Process.Start(string.Format("mailto:{0}?subject={1}&body={2}", EncodeMailToValue(mailItem.To), EncodeMailToValue(mailItem.Subject), EncodeMailToValue(mailItem.Body)));
            // Process.Start returns null when no new process is started for the link, which is
            // reported as false.
            ret = (mailProcess != null);
            return ret;
        }

        public bool SendMailTo(NeoMailItem mail)
        {
            bool ret = false;
            ret = SendUsingMailTo(mail);
            return ret;
        }

        private static string EncodeMailToValue(string value)
        {
            string encoded = HttpUtility.UrlEncode(value);
            // UrlEncode writes spaces as '+', which mailto values take literally, so "Hi there"
            // becomes "Hi+there" and then "Hi%20there"; a real '+' was already %2B. Null stays
            // null.
            return encoded == null ? null : encoded.Replace("+", "%20");
        }
    }
}
