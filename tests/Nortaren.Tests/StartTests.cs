// Job J1, the start as Android makes it: the device stand-in (stubs/AndroidHost) runs as a process of its own from a
// new install, against the CMS stand-in, and is driven through its standard input and output: the loading page
// (registration, manifest, language, conference choice, conference data, welcome tour), then the first page of the
// menu; on a second start, whose menu is built from the saved entry, a participant signs in by code and reaches the first
// page, the data is refreshed in the background and the drawer lists the menu.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using QuaroLin.CMS.Nortaren.MobileService.V2;
using Xunit;

namespace Nortaren.Tests
{
    public class StartTests : IDisposable
    {
        private readonly string dataDir, home;
        private readonly IDisposable service;

        public StartTests()
        {
            dataDir = TestEnvironment.CopyServiceData();
            service = MobileServiceHost.Start(TestEnvironment.ServicePort, dataDir);
            home = Path.Combine(Path.GetTempPath(), "nortaren-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
        }

        public void Dispose()
        {
            service.Dispose();
            Directory.Delete(dataDir, true);
            Directory.Delete(home, true);
        }

        [Fact]
        public void NewInstallLoadsTheChosenConferenceToTheFirstPageAndASecondStartGoesStraightThere()
        {
            using (var device = new Host(home))
            {
                // The device speaks German, which the app does not offer, so after registering and loading the manifest it asks.
                device.WaitFor("Select language");
                Assert.Contains("\"Platform\": \"Android\"", File.ReadAllText(Path.Combine(dataDir, "users.json")));
                device.Tap("mainDialogListView 0");
                device.WaitFor("Nortaren Autumn Forum 2027");
                device.Tap("MvxListView 0");
                var tour = device.WaitFor("TextViewPlus#loadingPageImageLoaded \"Start\"\n");
                Assert.Contains("ViewPager#loadingpage_viewpager (page 0 of 2)", tour);
                device.Tap("loadingPageImageLoaded");
                device.WaitFor("fragments [AuthenticationPageView]");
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

            public string WaitFor(string text)
            {
                string s;
                while (screens.TryTake(out s, TimeSpan.FromSeconds(60)))
                    if (s.Contains(text))
                        return s;
                throw new TimeoutException("No screen with " + text + "; the host printed:\n" + Output);
            }

            public void Tap(string target)
            {
                process.StandardInput.WriteLine("tap " + target);
            }

            public void Type(string target, string text)
            {
                process.StandardInput.WriteLine("type " + target + " " + text);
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
