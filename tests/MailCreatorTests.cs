using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

namespace NeoOutlookLib.Tests
{
    // One class, so that the tests that set the registry and the working folder never run in parallel.
    public class MailCreatorTests
    {
        /// <summary>
        /// Tests write progid here to pick Outlook or another client as default, and
        /// IsMSOutlookDefault is checked against it.
        /// </summary>
        private const string UserChoice = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\mailto\UserChoice";
        /// <summary>
        /// Both bodies are filled and IsHTML is false, so a test can see which body is used; the
        /// ampersand in Subject checks that links escape it as %26.
        /// </summary>
        private const string Json = "{\"To\":\"ann@example.com\",\"From\":\"bob@example.com\",\"Subject\":\"Hi & bye\",\"Body\":\"plain text\",\"HTMLBody\":\"<b>html</b>\",\"IsHTML\":false}";

        /// <summary>
        /// Sets the default handler as a side effect, so callers need no separate registry write.
        /// The temp path is escaped whole, for example C:\Temp\a.tmp becomes C%3A%5CTemp%5Ca.tmp.
        /// </summary>
        private static string MailLink(string progid, string json)
        {
            Registry.SetValue(UserChoice, "progid", progid);
            string path = Path.GetTempFileName();
            File.WriteAllText(path, json);
            return "vidyomail://open?path=" + Uri.EscapeDataString(path);
        }

        /// <summary>
        /// Captures what the Outlook stub's Display writes while job runs and asserts job's return
        /// value.
        /// </summary>
        private static string Shown(Func<bool> job, bool expected)
        {
            TextWriter stdout = Console.Out;
            StringWriter shown = new StringWriter();
            Console.SetOut(shown);
            try
            {
                Assert.Equal(expected, job());
            }
            finally
            {
                // Restoring in finally keeps a failed assertion from leaving later output
                // captured.
                Console.SetOut(stdout);
            }
            return shown.ToString();
        }

        // Places the mail-client stand-in at the path that the link spells under a fresh working folder.
        private static void MailClientAt(string link)
        {
            // A fresh GUID folder keeps File.Copy from throwing because the destination already
            // exists.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mail-client"), Path.Combine(dir, link));
            // The working folder stays changed after the test ends.
            Environment.CurrentDirectory = dir;
        }

        [Fact]
        public void ParseAndExecuteShowsTheMailInOutlookWhenOutlookIsDefault()
        {
            string link = MailLink("Outlook.URL.mailto.15", Json);
            string shown = Shown(() => new MailCreator(link).ParseAndExecute(), true);
            Assert.Contains("ann@example.com", shown);
            Assert.Contains("Hi & bye", shown);
            Assert.Contains("plain text", shown);
        }

        [Fact]
        public void ParseAndExecuteHandsTheMailToTheMailClientWhenAnotherIsDefault()
        {
            string link = MailLink("Thunderbird.Url.mailto", "{\"Subject\":\"Hi & bye\",\"Body\":\"a b\"}");
            // The JSON has no To, so the expected link has an empty address, and its spaces and
            // ampersand appear as %20 and %26.
            MailClientAt("mailto:?subject=Hi%20%26%20bye&body=a%20b");
            Assert.True(new MailCreator(link).ParseAndExecute());
        }

        [Fact]
        public void OpenMailToAndSendMailToStartTheMailClientAtTheMailsLink()
        {
            NeoMailItem mail = NeoMailItem.CreateNeoMailItem(Json);
            // The @ in the address appears as %40.
            MailClientAt("mailto:ann%40example.com?subject=Hi%20%26%20bye&body=plain%20text");
            // An empty link is enough here, because these methods take the mail directly.
            Assert.True(new MailCreator("").OpenMailTo(mail));
            Assert.True(new MailCreator("").SendMailTo(mail));
        }

        [Fact]
        public void ParseAndExecuteFailsForAnotherSchemeOrAMissingFile()
        {
            string link = MailLink("Outlook.URL.mailto.15", Json);
            // The first call changes the scheme. Appending x names a temp file that was never
            // written.
            Assert.False(new MailCreator(link.Replace("vidyomail", "othermail")).ParseAndExecute());
            Assert.False(new MailCreator(link + "x").ParseAndExecute());
            // With a non-Outlook default, a missing file must still fail, so both handler branches
            // are covered.
            Registry.SetValue(UserChoice, "progid", "Thunderbird.Url.mailto");
            Assert.False(new MailCreator(link + "x").ParseAndExecute());
        }

        [Fact]
        public void IsMSOutlookDefaultReadsTheUserChoice()
        {
            Registry.SetValue(UserChoice, "progid", "Outlook.URL.mailto.15");
            Assert.True(MailCreator.IsMSOutlookDefault());
            Registry.SetValue(UserChoice, "progid", "Thunderbird.Url.mailto");
            Assert.False(MailCreator.IsMSOutlookDefault());
        }

        [Fact]
        public void IsWindows10ReadsTheProductName()
        {
            string currentVersion = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            Registry.SetValue(currentVersion, "ProductName", "Windows 10 Pro");
            Assert.True(MailCreator.IsWindows10());
            Registry.SetValue(currentVersion, "ProductName", "Windows 7 Professional");
            Assert.False(MailCreator.IsWindows10());
        }

        [Theory]
        [InlineData(true, "<b>html</b>", "plain text")]
        [InlineData(false, "plain text", "<b>html</b>")]
        public void OpenMailGivesOutlookTheBodyThatIsHTMLChooses(bool isHTML, string given, string withheld)
        {
            NeoMailItem mail = NeoMailItem.CreateNeoMailItem(Json);
            // Overrides the IsHTML value read from the JSON.
            mail.IsHTML = isHTML;
            string shown = Shown(() => new MailCreator("").OpenMail(mail), true);
            Assert.Contains("ann@example.com", shown);
            Assert.Contains("Hi & bye", shown);
            Assert.Contains(given, shown);
            // The withheld body must not appear, so exactly one body reaches Outlook.
            Assert.DoesNotContain(withheld, shown);
        }

        [Fact]
        public void CreateNeoMailItemReadsEveryFieldOrGivesNull()
        {
            // The only false in Json is IsHTML's value, so this sets it to true.
            NeoMailItem mail = NeoMailItem.CreateNeoMailItem(Json.Replace("false", "true"));
            Assert.Equal(new[] { "ann@example.com", "bob@example.com", "Hi & bye", "plain text", "<b>html</b>" }, new[] { mail.To, mail.From, mail.Subject, mail.Body, mail.HTMLBody });
            Assert.True(mail.IsHTML);
            // Input that is not JSON gives null instead of throwing.
            Assert.Null(NeoMailItem.CreateNeoMailItem("not json"));
        }
    }
}
