// Stand-in for the host test platform, which can't be had here. It loads the plug-in DLLs named on
// its command line, lets each plug-in add its item to the main window's menu, and calls the public
// methods typed on standard input ("SPIOpen 0") on the UI thread, the way the platform's scripts
// call a plug-in's API, printing each call with its returned value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace JalleDex.Core
{
    static class Host
    {
        [STAThread]
        static void Main(string[] args)
        {
            var menu = new ToolStripMenuItem("Plug-ins");
            var menuStrip = new MenuStrip();
            menuStrip.Items.Add(menu);
            var window = new Form { Text = "JalleDex host", MainMenuStrip = menuStrip };
            window.Controls.Add(menuStrip);

            var plugins = new List<PluginBase>();
            foreach (string path in args)
            {
                foreach (Type type in Assembly.LoadFrom(path).GetTypes())
                {
                    if (type.IsAbstract || !typeof(PluginBase).IsAssignableFrom(type))
                        continue;
                    var plugin = (PluginBase)Activator.CreateInstance(type);
                    plugin.AddInMenu(menu);
                    plugin.RegisterEvent();
                    plugins.Add(plugin);
                }
            }

            window.Shown += delegate
            {
                new Thread(() => ReadCommands(window, plugins)) { IsBackground = true }.Start();
            };
            Application.Run(window);
        }

        static void ReadCommands(Form window, List<PluginBase> plugins)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string answer = (string)window.Invoke((Func<string>)(() => Call(plugins, words)));
                Console.WriteLine(answer);
            }
        }

        static string Call(List<PluginBase> plugins, string[] words)
        {
            string call = string.Join(" ", words);
            foreach (PluginBase plugin in plugins)
            {
                foreach (MethodInfo method in plugin.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (method.Name != words[0] || parameters.Length != words.Length - 1)
                        continue;
                    try
                    {
                        var values = new object[parameters.Length];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = Convert.ChangeType(words[i + 1], parameters[i].ParameterType, CultureInfo.InvariantCulture);
                        return call + " -> " + method.Invoke(plugin, values);
                    }
                    catch (TargetInvocationException e)
                    {
                        return "error: " + call + ": " + e.InnerException.Message;
                    }
                    catch (Exception e)
                    {
                        return "error: " + call + ": wrong arguments (" + e.Message + ")";
                    }
                }
            }
            return "error: no plug-in method " + words[0] + " taking " + (words.Length - 1) + " argument(s)";
        }
    }
}
