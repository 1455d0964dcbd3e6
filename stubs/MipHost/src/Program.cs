// Stand-in for the video-management host program: loads plug-ins, starts those of its environment, runs one search for client plug-ins, closes them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;

namespace MipHost
{
    public static class Program
    {
        private const string Usage =
            "MipHost --config <host.json> --env client|recordingserver [--env ...] [--seconds <run time>]\n" +
            "        [--from <UTC time> --to <UTC time> [--filter <filter value>] [--edit <control>=<value>]...] <plug-in.dll>...";

        public static int Main(string[] args)
        {
            string config = null, filter = "";
            var environment = EnvironmentType.Client;
            // Several environments share this process (e.g. a recording server and a client): message communication is in-process.
            var environments = new List<EnvironmentType>();
            double seconds = 0;
            DateTime? from = null, to = null;
            var plugins = new List<string>();
            var edits = new List<string>();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--config": config = args[++i]; break;
                        case "--env": environments.Add(environment = (EnvironmentType)Enum.Parse(typeof(EnvironmentType), args[++i], true)); break;
                        case "--seconds": seconds = double.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "--from": from = ParseTime(args[++i]); break;
                        case "--to": to = ParseTime(args[++i]); break;
                        case "--filter": filter = args[++i]; break;
                        case "--edit": edits.Add(args[++i]); break;
                        default: plugins.Add(args[i]); break;
                    }
                }
                if (config == null || plugins.Count == 0 || from.HasValue != to.HasValue)
                    throw new ArgumentException("missing arguments");
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(e.Message + "\n" + Usage);
                return 2;
            }

            if (environments.Count == 0)
                environments.Add(environment);
            HostStandIn.Start(config, environment);
            // A plug-in's own dependencies load from its folder, whatever version its references name.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => plugins
                .Select(p => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(p)), new AssemblyName(e.Name).Name + ".dll"))
                .Where(File.Exists).Select(Assembly.LoadFrom).FirstOrDefault();

            var definitions = new List<PluginDefinition>();
            var backgrounds = new List<BackgroundPlugin>();
            var agents = new List<SearchAgentPlugin>();
            foreach (var file in plugins)
            {
                var types = LoadableTypes(Assembly.LoadFrom(Path.GetFullPath(file)));
                foreach (var type in types.Where(Is<PluginDefinition>))
                {
                    PluginDefinition definition = null;
                    try
                    {
                        definition = (PluginDefinition)Activator.CreateInstance(type);
                        Console.WriteLine($"Loaded {definition.Name} {definition.VersionString} ({definition.Manufacturer})");
                        definition.Init();
                        definitions.Add(definition);
                        backgrounds.AddRange(definition.BackgroundPlugins ?? new List<BackgroundPlugin>());
                        agents.AddRange(definition.SearchAgentPlugins ?? Enumerable.Empty<SearchAgentPlugin>());
                    }
                    catch (Exception e) when (e is TypeLoadException || e.InnerException is TypeLoadException)
                    {
                        // A definition that makes its WPF plug-ins (user controls, settings panels) cannot be made or initialised
                        // where WPF is missing (Mono): the assembly's background and search-agent plug-ins are taken as it would list them.
                        Console.WriteLine($"{type.Name} cannot be {(definition == null ? "made" : "initialised")} on this runtime " +
                                          $"({(e.InnerException ?? e).Message}); taking its background and search-agent plug-ins");
                        backgrounds.AddRange(Make<BackgroundPlugin>(types));
                        agents.AddRange(Make<SearchAgentPlugin>(types));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"{type.Name} failed to load: {e}");
                    }
                }
            }

            var started = backgrounds.Where(b => b.TargetEnvironments.Any(environments.Contains)).ToList();
            foreach (var background in started)
            {
                background.Init();
                Console.WriteLine($"Started background plug-in {background.Name}");
            }

            var watch = System.Diagnostics.Stopwatch.StartNew();
            if (from.HasValue && environments.Contains(EnvironmentType.Client))
            {
                foreach (var agent in agents)
                {
                    Search(agent, from.Value, to.Value, filter, edits);
                }
            }

            var rest = TimeSpan.FromSeconds(seconds) - watch.Elapsed;
            if (rest > TimeSpan.Zero)
                Thread.Sleep(rest);

            foreach (var background in started)
                background.Close();
            foreach (var definition in definitions)
                definition.Close();
            Console.WriteLine("Closed");
            // Plug-in threads that still sleep out their period would hold the process; the host ends it.
            Environment.Exit(0);
            return 0;
        }

        private static DateTime ParseTime(string text) =>
            DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types built on what this runtime lacks (e.g. WPF controls) stay unloaded.
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        private static IEnumerable<T> Make<T>(Type[] types)
        {
            foreach (var type in types.Where(Is<T>))
            {
                T plugin;
                try
                {
                    plugin = (T)Activator.CreateInstance(type);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{type.Name} cannot be made: {(e.InnerException ?? e).Message}");
                    continue;
                }
                yield return plugin;
            }
        }

        private static bool Is<T>(Type type)
        {
            try
            {
                return typeof(T).IsAssignableFrom(type) && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>One search over the cameras of the configuration, with the filter value given to each of the agent's filters.</summary>
        private static void Search(SearchAgentPlugin agent, DateTime from, DateTime to, string filterText, List<string> edits)
        {
            agent.Init();
            var cameras = Configuration.Instance.GetItemsByKind(Kind.Camera).SelectMany(folder => folder.GetChildren()).ToList();
            var definition = agent.CreateSearchDefinition(new SearchScope(cameras));
            var editors = new List<Control>();
            foreach (var filter in agent.SearchFilterCategory?.SearchFilters ?? Enumerable.Empty<SearchFilter>())
            {
                var value = filter.CreateValue();
                if (value is StringFilterValue text)
                    text.Text = filterText;
                var editor = edits.Count > 0 ? ShowFilterEditor(agent.GetType().Assembly, value) : null;
                if (editor != null)
                    editors.Add(editor);
                definition.SearchCriteria.Add(filter, value);
            }
            int count = 0;
            definition.SearchResultsReady += (session, results) =>
            {
                foreach (var result in results)
                {
                    Interlocked.Increment(ref count);
                    Console.WriteLine($"RESULT {result.Title} | {result.Item?.Name} | begin {result.BeginTime:o} | trigger {result.TriggerTime:o} | end {result.EndTime:o}");
                }
            };
            definition.ErrorOccurred += (session, error) => Console.WriteLine($"SEARCH ERROR {error?.Message}");
            definition.Init();
            if (editors.Count > 0)
            {
                // As in a client, an editor gets its cameras from a search; the user's edits come after it.
                RunSearch(definition, from, to, cameras, editors);
                editors.ForEach(editor => Edit(editor, edits));
            }
            Console.WriteLine($"Search {agent.Name} from {from:o} to {to:o} on {cameras.Count} camera(s)");
            try
            {
                RunSearch(definition, from, to, cameras, editors);
            }
            catch (AggregateException e) when (e.InnerException is TypeLoadException)
            {
                // Results built on what this runtime lacks (e.g. WPF types) cannot be made here.
                Console.WriteLine($"Search {agent.Name}: its results cannot be made on this runtime ({e.InnerException.Message})");
            }
            Console.WriteLine($"Search {agent.Name} done: {count} result(s)");
            definition.Close();
            agent.Close();
            editors.ForEach(editor => editor.FindForm().Dispose());
        }

        /// <summary>The search runs on a worker thread while this one keeps the editors' window going, as in a client.</summary>
        private static void RunSearch(SearchDefinition definition, DateTime from, DateTime to, List<Item> cameras, List<Control> editors)
        {
            var search = System.Threading.Tasks.Task.Run(() => definition.RunSearch(new SearchInput { SessionId = Guid.NewGuid(), From = from, To = to, Items = cameras, SortOrder = SearchSortOrder.Ascending }, CancellationToken.None));
            while (!search.Wait(10))
                if (editors.Count > 0)
                    Application.DoEvents();
        }

        /// <summary>
        /// The filter's edit control, where it hosts a WinForms editor (WPF does not run here): the plug-in's WinForms
        /// control taking the value as FilterValue is shown.
        /// </summary>
        private static Control ShowFilterEditor(Assembly assembly, FilterValueBase value)
        {
            var type = LoadableTypes(assembly).FirstOrDefault(t => typeof(Control).IsAssignableFrom(t) && t.GetProperty("FilterValue")?.PropertyType.IsInstanceOfType(value) == true);
            if (type == null)
                return null;
            var editor = (Control)Activator.CreateInstance(type);
            type.GetProperty("FilterValue").SetValue(editor, value);
            var form = new Form { Text = type.Name, AutoSize = true };
            form.Controls.Add(editor);
            form.Show();
            return editor;
        }

        /// <summary>Sets the editor's controls named in the edits as a user would.</summary>
        private static void Edit(Control editor, List<string> edits)
        {
            foreach (var edit in edits)
            {
                var name = edit.Split('=')[0];
                var text = edit.Substring(name.Length + 1);
                var control = editor.Controls.Find(name, true).FirstOrDefault();
                if (control is ComboBox list)
                    list.SelectedItem = list.Items.Cast<object>().FirstOrDefault(item => list.GetItemText(item) == text);
                else if (control is CheckBox box)
                    box.Checked = bool.Parse(text);
                else if (control is NumericUpDown number)
                    number.Value = decimal.Parse(text, CultureInfo.InvariantCulture);
                else if (control != null)
                    control.Text = text;
                else
                    Console.WriteLine($"{editor.GetType().Name} has no control {name}");
            }
        }
    }
}
