// The app's resources (Resources/, made into Nortaren.Mobile.Droid.Resource by aapt): the app is started as the device
// does, and in its main activity every layout of the Resource class is inflated by the binding inflater, with no data.
// Each view that the Droid code looks up (FindViewById<T>(id), read from the code itself) must be found in a layout that
// the same source file names, with a type that the code's T accepts; a layout that the code casts when it inflates it
// must have a root of that type. A Visible or Hidden binding (a bool) takes no converter that gives ViewStates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.StandIn;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.Views;
using Xunit;

namespace Nortaren.Tests
{
    public class LayoutTests
    {
        [Fact]
        public void EveryLayoutInflatesWithTheViewsTheCodeLooksUp()
        {
            if (Device.TopActivity == null)
                Device.LaunchMain(typeof(Setup).Assembly);
            var deadline = DateTime.UtcNow.AddSeconds(90);
            while (!(Device.TopActivity is FragmentContainer) && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            var activity = Assert.IsType<FragmentContainer>(Device.TopActivity);

            var layouts = new Dictionary<int, View>();
            var failures = new List<string>();
            Device.UiThread.Invoke(() =>
            {
                foreach (var field in typeof(Resource.Layout).GetFields())
                {
                    var context = new MvxAndroidBindingContext(activity, activity, null);
                    try { layouts[(int)field.GetValue(null)] = context.BindingInflate((int)field.GetValue(null), null); }
                    catch (Exception e) { failures.Add(field.Name + " does not inflate: " + e); }
                }
            });

            foreach (var file in Directory.GetFiles(Path.Combine(SourceRoot(), "003_Nortaren", "src", "Mobile", "Droid"), "*.cs", SearchOption.AllDirectories))
            {
                var code = File.ReadAllText(file);
                var named = Regex.Matches(code, @"Resource\.Layout\.(\w+)|\b(21309\d{5})\b")
                    .Select(m => m.Groups[1].Success ? (int)typeof(Resource.Layout).GetField(m.Groups[1].Value).GetValue(null) : int.Parse(m.Groups[2].Value))
                    .Distinct().Where(layouts.ContainsKey).Select(id => layouts[id]).ToList();
                foreach (Match m in Regex.Matches(code, @"FindViewById\s*<\s*([\w.]+)\s*>\s*\(\s*(?:Resource\.Id\.(\w+)|(\d+))\s*\)"))
                {
                    var id = m.Groups[2].Success ? (int)typeof(Resource.Id).GetField(m.Groups[2].Value).GetValue(null) : int.Parse(m.Groups[3].Value);
                    var found = named.Select(root => root.FindViewById(id)).Where(v => v != null).ToList();
                    if (found.Count == 0)
                        failures.Add(Path.GetFileName(file) + ": no layout it names has " + (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value));
                    else if (!found.Any(v => Accepts(m.Groups[1].Value, v)))
                        failures.Add(Path.GetFileName(file) + ": " + m.Value + " finds " + found[0].GetType().Name);
                }
                foreach (Match m in Regex.Matches(code, @"\(\s*([\w.]+)\s*\)\s*[\w.]*Inflate\s*\(\s*Resource\.Layout\.(\w+)[^;]*|Inflate\s*\(\s*Resource\.Layout\.(\w+)[^;]*\)\s*as\s+([\w.]+)"))
                {
                    var name = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                    var type = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[4].Value;
                    View root;
                    if (layouts.TryGetValue((int)typeof(Resource.Layout).GetField(name).GetValue(null), out root) && !Accepts(type, root))
                        failures.Add(name + " has no " + type + " root");
                }
            }
            // Visible and Hidden take a bool: a converter that returns the ViewStates of Visibility shows the view the wrong way round.
            var converters = Mvx.Resolve<IMvxValueConverterLookup>();
            foreach (var file in Directory.GetFiles(Path.Combine(SourceRoot(), "003_Nortaren", "Resources", "layout")))
                foreach (Match m in Regex.Matches(File.ReadAllText(file), @"\b(?:Visible|Hidden) [^;""]*Converter=(\w+)"))
                    if (new object[] { null, true, "" }.Any(v => { try { return converters.Find(m.Groups[1].Value).Convert(v, typeof(bool), null, CultureInfo.InvariantCulture) is ViewStates; } catch (Exception) { return false; } }))
                        failures.Add(Path.GetFileName(file) + ": " + m.Value + " gives ViewStates to a bool");
            Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
        }

        // The view is of a type that the code's name for a type stands for (a simple name matches any view type of that name).
        private static bool Accepts(string typeName, View view)
        {
            var simple = typeName.Substring(typeName.LastIndexOf('.') + 1);
            for (var t = view.GetType(); t != null; t = t.BaseType)
                if (t.FullName == typeName || t.Name == simple)
                    return true;
            return false;
        }

        private static string SourceRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Nortaren.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
