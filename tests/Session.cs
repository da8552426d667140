using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Larper64.Tests
{
    /// <summary>
    /// What Main does around the message loop: the core is initialized once before any window and
    /// shut down, with OpenTK's input thread, after the last one.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public ProgramFixture()
        {
            Emu.Initialize();
        }

        public void Dispose()
        {
            Emu.Shutdown();
            OpenTK.Toolkit.Init().Dispose();
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// One start of the program: a MainWindow in a working directory of its own, with the settings
    /// read anew from that directory as a new process would.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public readonly MainWindow window;

        public Session(string folder = null, string configText = null)
        {
            folder = folder ?? Path.Combine(Path.GetTempPath(), "larper64-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            if (configText != null)
            {
                File.WriteAllText("config.ini", configText);
            }
            typeof(Config).GetField("values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            this.window = new MainWindow();
            this.window.Show();
            Application.DoEvents();
        }

        public ToolStripMenuItem Item(params string[] path)
        {
            ToolStripItemCollection items = this.window.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            return item;
        }

        public void Click(params string[] path)
        {
            this.Item(path).PerformClick();
        }

        public T Field<T>(string name)
        {
            return (T)typeof(MainWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.window);
        }

        public static T CoreField<T>(string name)
        {
            return (T)typeof(Emu).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Chooses the file in File > Load ROM by typing its name into the dialog, and answers an
        /// error box with Return. Returns whether the box was shown.
        /// </summary>
        public bool LoadRom(string path)
        {
            bool errorShown = false;
            Thread user = new Thread(() =>
            {
                string dialog = Xdotool("search --sync --onlyvisible --name ^Open$").Split('\n')[0];
                Xdotool("type --window " + dialog + " --delay 10 " + path);
                Thread.Sleep(500);
                Xdotool("key --window " + dialog + " Return");
                Thread.Sleep(1500);
                string error = Xdotool("search --onlyvisible --name ^Error$").Split('\n')[0];
                errorShown = error != "";
                if (errorShown)
                {
                    Xdotool("key --window " + error + " Return");
                }
            });
            user.Start();
            this.Click("File", "Load ROM");
            user.Join();
            return errorShown;
        }

        /// <summary>
        /// Runs the message loop, and so the frames, for a while. The frame loop goes on while no X
        /// event is pending, so a second thread sends the window events as a user's input would.
        /// </summary>
        public void RunFor(int milliseconds)
        {
            ApplicationContext context = new ApplicationContext();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = milliseconds };
            timer.Tick += (sender, e) =>
            {
                timer.Dispose();
                context.ExitThread();
            };
            timer.Start();
            string window = this.window.Handle.ToString();
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                Thread input = new Thread(() =>
                {
                    while (!done.WaitOne(50))
                    {
                        Xdotool("key --window " + window + " shift");
                    }
                });
                input.Start();
                Application.Run(context);
                done.Set();
                input.Join();
            }
        }

        /// <summary>
        /// Runs xdotool and returns what it printed, such as the windows that a search found.
        /// </summary>
        public static string Xdotool(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            if (!this.window.IsDisposed)
            {
                this.window.Close();
            }
        }
    }
}
