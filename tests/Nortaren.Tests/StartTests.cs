// The start as Android makes it: the device stand-in (stubs/AndroidHost) runs as a process of its own from a
// new install, against the CMS stand-in, and is driven through its standard input and output: the loading page
// (registration, manifest, language, conference choice, conference data, welcome tour), then the first page of the
// menu; on a second start, whose menu is built from the saved entry, a participant signs in by code and reaches the first
// page, the data is refreshed in the background and the drawer lists the menu. Signed in, the participant goes through
// the drawer to a speaker's and a hall's profile, the news and the dialogues as a user does, and the drawer marks the
// entry opened last; a message that another participant's device sends after the dialogue was left stays unread there.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using Xunit;

namespace Nortaren.Tests
{
    public class StartTests : IDisposable
    {
        private static readonly int ChatPort = ChatTests.FreePort();
        private readonly string dataDir, home, otherHome;
        private readonly IDisposable service;

        public StartTests()
        {
            dataDir = TestEnvironment.CopyServiceData();
            service = MobileServiceHost.Start(TestEnvironment.ServicePort, dataDir, ChatPort);
            home = Path.Combine(Path.GetTempPath(), "nortaren-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            otherHome = home + "-other";
            Directory.CreateDirectory(Path.Combine(otherHome, "Documents"));
        }

        public void Dispose()
        {
            service.Dispose();
            Directory.Delete(dataDir, true);
            Directory.Delete(home, true);
            Directory.Delete(otherHome, true);
        }

        [Fact]
        public void NewInstallLoadsTheChosenConferenceToTheFirstPageAndASecondStartGoesStraightThere()
        {
            using (var device = new Host(home))
            {
                PassLoadingPage(device);
                Assert.Contains("\"Platform\": \"Android\"", File.ReadAllText(Path.Combine(dataDir, "users.json")));
                device.Tap("ButtonSettings");
                var first = device.WaitFor("fragments [TabsHolderView [EventListView]]");
                Assert.Contains("\"Opening keynote: data for people\"", first);
            }

            var events = Path.Combine(dataDir, "nortaren2027", "Events.json");
            var items = JsonNode.Parse(File.ReadAllText(events)).AsArray();
            items[0]["Title"]["en-Us"] = "Opening keynote, moved to 9:45";
            items[0]["ModifiedAt"] = DateTime.UtcNow.ToString("o");
            File.WriteAllText(events, items.ToJsonString());

            using (var device = new Host(home))
            {
                device.WaitFor("fragments [AuthenticationPageView]");
                device.Type("PinEditText", "1111");
                device.Tap("ButtonEnter");
                device.WaitFor("\"Opening keynote, moved to 9:45\"");
                Assert.DoesNotContain("LoadingPageView", device.Output);
                device.Tap("menuButton");
                device.WaitFor("TextViewPlus#menuItemTextTextView \"Speakers\"");
            }
        }

        [Fact]
        public void SignedInParticipantPicksADayOnProfilesReadsNewsTitlesAndOpensADialogueFromItsRow()
        {
            using (var device = new Host(home))
            {
                SignIn(device, "1111");

                // A speaker's and a hall's profile list the events of the day picked.
                foreach (var entry in new[] { "\"Anna Petrova\"", "<ExpertProfileListView>", "\"Main hall\"", "<AreaProfilePageView>" }.Chunk(2))
                {
                    device.Tap("menuButton");
                    device.Tap(entry[0]);
                    device.WaitFor(entry[1], "\"June 15\" [x]");
                    device.Tap("\"June 16\"");
                    device.WaitFor("\"Closing panel: the next five years\"");
                }

                // The drawer marks the entry opened last; a news row shows the author, then the title.
                device.Tap("menuButton");
                Assert.Matches("MenuItemBackground background #\\w+\n.*\n.*\"Main hall\"", device.WaitFor("menuListGrid"));
                device.Tap("menuItemTextTextView:11");
                Assert.Contains("\"Organisers\"", device.WaitFor("\"Venue plan published\""));

                // A row of the dialogues opens its conversation.
                Assert.Contains("\"Hi Anna, shall we meet before the keynote?\"", OpenDialogue(device, "\"Miller\""));

                // James writes once Anna has left the dialogue: its row shows the message unread.
                device.Back();
                device.WaitFor("<ConversationHistoryView>", "@drawable/RoundBlue gone");
                using (var james = new Host(otherHome))
                {
                    SignIn(james, "2222");
                    OpenDialogue(james, "\"Petrova\"");
                    james.Type("txtNewMessage", "Are you at the hall yet?");
                    james.Tap("btnSend");
                    device.WaitFor("<ConversationHistoryView>", "@drawable/RoundBlue\n");
                }
                // The left conversation, had it kept reading, would have marked the message read by now.
                System.Threading.Thread.Sleep(2000);
                device.Tap("menuButton");
                Assert.Contains("@drawable/RoundBlue\n", device.WaitFor("menuListGrid"));
            }
        }

        /// <summary>
        /// A new install: the device speaks German, which the app does not offer, so after registering and loading the
        /// manifest it asks; English and the first conference are chosen, and Start on the tour leads to the sign-in page.
        /// </summary>
        private static void PassLoadingPage(Host device)
        {
            device.WaitFor("Select language");
            device.Tap("mainDialogListView 0");
            device.WaitFor("Nortaren Autumn Forum 2027");
            device.Tap("MvxListView 0");
            var tour = device.WaitFor("TextViewPlus#loadingPageImageLoaded \"Start\"\n");
            Assert.Contains("ViewPager#loadingpage_viewpager (page 0 of 2)", tour);
            device.Tap("loadingPageImageLoaded");
            device.WaitFor("fragments [AuthenticationPageView]");
        }

        /// <summary>A new install, past its loading page, signs in with the participant's code and shows the first page.</summary>
        private static void SignIn(Host device, string code)
        {
            PassLoadingPage(device);
            device.Type("PinEditText", code);
            device.Tap("ButtonEnter");
            device.WaitFor("fragments [TabsHolderView [EventListView]]");
        }

        /// <summary>Opens Messages through the drawer and taps the first dialogue, with the contact shown; returns its screen.</summary>
        private static string OpenDialogue(Host device, string contact)
        {
            device.Tap("menuButton");
            device.Tap("\"Messages\"");
            device.WaitFor("<ConversationHistoryView>", contact);
            device.Tap("MvxListView 0");
            return device.WaitFor("fragments [ConversationView]");
        }

        // The host as a process of its own, and the screens it prints.
        private class Host : IDisposable
        {
            private readonly Process process;
            private readonly BlockingCollection<string> screens = new BlockingCollection<string>();
            private readonly StringBuilder output = new StringBuilder(), screen = new StringBuilder();

            public Host(string home)
            {
                var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"))
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                start.Environment["HOME"] = home;
                start.Environment["NORTAREN_CHAT_PORT"] = ChatPort.ToString();
                start.Environment["LANG"] = start.Environment["LC_ALL"] = "de_DE.UTF-8";
                process = Process.Start(start);
                process.OutputDataReceived += (s, e) => Read(e.Data);
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine("E " + e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            public string Output
            {
                get { lock (output) return output.ToString(); }
            }

            private void Read(string line)
            {
                if (line == null)
                {
                    screens.CompleteAdding();
                    return;
                }
                lock (output)
                    output.AppendLine(line);
                if (line.StartsWith("=== screen"))
                    screen.Clear();
                else if (line == "=== end ===")
                    screens.Add(screen.ToString());
                else
                    screen.Append(line).Append('\n');
            }

            public string WaitFor(params string[] texts)
            {
                string s;
                while (screens.TryTake(out s, TimeSpan.FromSeconds(60)))
                    if (texts.All(s.Contains))
                        return s;
                throw new TimeoutException("No screen with " + string.Join(", ", texts) + "; the host printed:\n" + Output);
            }

            public void Tap(string target)
            {
                process.StandardInput.WriteLine("tap " + target);
            }

            public void Type(string target, string text)
            {
                process.StandardInput.WriteLine("type " + target + " " + text);
            }

            public void Back()
            {
                process.StandardInput.WriteLine("back");
            }

            public void Dispose()
            {
                if (!process.HasExited)
                    process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000))
                    process.Kill();
                process.Dispose();
            }
        }
    }
}
