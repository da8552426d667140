/*
 * Drives a real MainWindow through its menus, a file dialog and X keyboard events. It checks the
 * results through private fields read by reflection, the core's static fields, OpenGL and OpenAL
 * state, and the config file. Each test opens a Session in a fresh directory and pumps frames with
 * RunFor between steps.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OpenTK.Audio.OpenAL;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace Larper64.Tests
{
    /// <summary>
    /// Every test joins the collection whose fixture initializes the core once; xUnit runs a
    /// collection's tests one at a time, which these tests need because they share the current
    /// directory, the core's statics and the X display.
    /// </summary>
    [Collection("Program")]
    public class MainWindowTests
    {
        /// <summary>
        /// The first four bytes are the big-endian header that Emu.LoadRom accepts. They are
        /// followed by 320*480 bytes, each (row ^ column) of a 320-wide grid: data byte 321 (row 1,
        /// column 1) is 0 and byte 322 is 3. Because a drawn pixel mixes in value ^ 0x55, no frame
        /// is black.
        /// </summary>
        private static string MakeRom()
        {
            string path = Path.GetFullPath("game.z64");
            File.WriteAllBytes(path, new byte[] { 0x80, 0x37, 0x12, 0x40 }.Concat(Enumerable.Range(0, 320 * 480).Select(i => (byte)(i / 320 ^ i % 320))).ToArray());
            return path;
        }

        private static bool SurfaceIsBlack(Session session)
        {
            // Three bytes per pixel, so a 640x480 surface needs 921,600 bytes; the surface counts
            // as black only when every byte is zero.
            Size size = session.Field<Control>("glControl").ClientSize;
            byte[] pixels = new byte[size.Width * size.Height * 3];
            // Mesa's software renderer under Xvfb reads the front buffer as black, and keeps the
            // last frame drawn, or cleared, in the back buffer after the swap.
            GL.ReadBuffer(ReadBufferMode.Back);
            GL.ReadPixels(0, 0, size.Width, size.Height, PixelFormat.Rgb, PixelType.UnsignedByte, pixels);
            return pixels.All(b => b == 0);
        }

        private static string[] Checked(Session session, params string[] path)
        {
            // Returns the text of each checked entry directly under the menu path, skipping
            // separators and any other items that are not menu items.
            return session.Item(path).DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Checked).Select(i => i.Text).ToArray();
        }

        [Fact]
        public void StartOpensTheWindowFromTheSettings()
        {
            using (Session session = new Session())
            {
                // With no config.ini the window starts at 2x of 320x240, with the menu strip's
                // height added to the picture's height.
                Assert.Equal(new Size(640, 480 + session.window.MainMenuStrip.Height), session.window.ClientSize);
                Assert.Equal(new[] { "Bilinear" }, Checked(session, "Options", "Video Filter"));
                Assert.Equal(new[] { "2x" }, Checked(session, "Options", "Window Size"));
                Assert.True(Directory.Exists("States") && Directory.Exists("Saves"));
            }
            // A filter name that does not parse falls back to Point.
            using (Session session = new Session(configText: "VideoFilter=Sharp\nWindowSize=1\n"))
            {
                Assert.Equal(new[] { "Point" }, Checked(session, "Options", "Video Filter"));
                Assert.Equal(new Size(320, 240 + session.window.MainMenuStrip.Height), session.window.ClientSize);
            }
        }

        [Fact]
        public void LoadRomRunsTheGameAndRefusesOtherFiles()
        {
            using (Session session = new Session())
            {
                // LoadRom returns whether an error box appeared, so false means the ROM was
                // accepted.
                Assert.False(session.LoadRom(MakeRom()));
                session.RunFor(500);
                Assert.True(session.Field<bool>("emuRunning"));
                // After 500 ms of frames, the surface shows the ROM pattern.
                Assert.False(SurfaceIsBlack(session));

                File.WriteAllText("notes.txt", "not a ROM");
                // A file without an N64 header is refused with an error box, and the running game
                // stops.
                Assert.True(session.LoadRom(Path.GetFullPath("notes.txt")));
                Assert.False(session.Field<bool>("emuRunning"));
                session.RunFor(300);
                Assert.True(SurfaceIsBlack(session));
            }
        }

        [Fact]
        public void HeldKeysReachTheCore()
        {
            using (Session session = new Session())
            {
                session.LoadRom(MakeRom());
                // Keys held through xdotool stay down at the X server until keyup, so the finally
                // block releases them even if the run throws; otherwise they would leak into later
                // tests.
                Session.Xdotool("keydown Home keydown Up keydown Left");
                try
                {
                    session.RunFor(400);
                }
                finally
                {
                    Session.Xdotool("keyup Home keyup Up keyup Left");
                }
                Emu.Input input = Session.CoreField<Emu.Input>("input");
                // The test expects Home to give button value 2048, Up to push the stick to the top
                // of its byte range, and Left to the bottom; 128 is the centre.
                Assert.Equal(2048, input.buttons);
                Assert.Equal(255, input.analog_y);
                Assert.Equal(0, input.analog_x);
                session.RunFor(200);
                input = Session.CoreField<Emu.Input>("input");
                Assert.Equal(0, input.buttons);
                Assert.Equal(128, input.analog_x);
            }
        }

        [Fact]
        public void GameMenuPausesResetsAndPowersOff()
        {
            using (Session session = new Session())
            {
                session.LoadRom(MakeRom());
                // Pause stops frames, so the core's frame count stays the same across 300 ms of
                // the loop; a second click resumes them.
                session.Click("Game", "Pause");
                int frames = Session.CoreField<int>("frameCount");
                session.RunFor(300);
                Assert.Equal(frames, Session.CoreField<int>("frameCount"));
                session.Click("Game", "Pause");
                session.RunFor(300);
                Assert.True(Session.CoreField<int>("frameCount") > frames);

                session.Click("Game", "Reset");
                // Reset and Power Cycle both set the frame count back to 0 at once, before the
                // loop runs again.
                Assert.Equal(0, Session.CoreField<int>("frameCount"));
                session.RunFor(200);
                session.Click("Game", "Power Cycle");
                Assert.Equal(0, Session.CoreField<int>("frameCount"));

                session.Click("Game", "Power Off");
                session.RunFor(300);
                Assert.False(session.Field<bool>("emuRunning"));
                // Power Off stops emulation, and the frames after it leave the surface black.
                Assert.True(SurfaceIsBlack(session));
            }
        }

        [Fact]
        public void FastForwardStopsWaitingForTheSoundQueue()
        {
            using (Session session = new Session())
            {
                session.LoadRom(MakeRom());
                // Sound at a twentieth of its speed keeps paced frames few however fast the machine renders.
                AL.Source(session.Field<int>("audioSource"), ALSourcef.Pitch, 0.05f);
                int start = Session.CoreField<int>("frameCount");
                session.RunFor(1000);
                int paced = Session.CoreField<int>("frameCount") - start;
                session.Click("Options", "Fast Forward");
                start = Session.CoreField<int>("frameCount");
                session.RunFor(1000);
                int fast = Session.CoreField<int>("frameCount") - start;
                // With fast forward on, frames no longer follow the slowed sound, so the count
                // over the same second must exceed twice the paced count; the message reports both
                // counts on failure.
                Assert.True(fast > 2 * paced, "paced " + paced + ", fast forward " + fast);
            }
        }

        [Fact]
        public void VideoFilterSetsTheTextureFilter()
        {
            using (Session session = new Session())
            {
                int min, mag;
                session.Click("Options", "Video Filter", "Point");
                GL.BindTexture(TextureTarget.Texture2D, session.Field<int>("texture"));
                GL.GetTexParameter(TextureTarget.Texture2D, GetTextureParameter.TextureMinFilter, out min);
                GL.GetTexParameter(TextureTarget.Texture2D, GetTextureParameter.TextureMagFilter, out mag);
                // Point maps to Nearest for both minification and magnification, and Bilinear maps
                // to Linear for both.
                Assert.Equal(new[] { (int)All.Nearest, (int)All.Nearest }, new[] { min, mag });
                session.Click("Options", "Video Filter", "Bilinear");
                GL.GetTexParameter(TextureTarget.Texture2D, GetTextureParameter.TextureMinFilter, out min);
                GL.GetTexParameter(TextureTarget.Texture2D, GetTextureParameter.TextureMagFilter, out mag);
                Assert.Equal(new[] { (int)All.Linear, (int)All.Linear }, new[] { min, mag });
            }
        }

        [Fact]
        public void WindowSizeScalesAndFullscreenComesAndGoes()
        {
            using (Session session = new Session())
            {
                session.Click("Options", "Window Size", "3x");
                // 3x scales the 320x240 base to 960x720, and it must be the only checked size.
                Assert.Equal(new Size(960, 720 + session.window.MainMenuStrip.Height), session.window.ClientSize);
                Assert.Equal(new[] { "3x" }, Checked(session, "Options", "Window Size"));

                session.Click("Options", "Window Size", "Fullscreen");
                // Fullscreen hides the menu and removes the border; a second click brings back the
                // menu, a sizable border and the normal window state.
                Assert.False(session.window.MainMenuStrip.Visible);
                Assert.Equal(FormBorderStyle.None, session.window.FormBorderStyle);
                session.Click("Options", "Window Size", "Fullscreen");
                Assert.True(session.window.MainMenuStrip.Visible);
                Assert.Equal(FormBorderStyle.Sizable, session.window.FormBorderStyle);
                Assert.Equal(FormWindowState.Normal, session.window.WindowState);
            }
        }

        [Fact]
        public void DisableAudioQueuesSilence()
        {
            using (Session session = new Session())
            {
                session.LoadRom(MakeRom());
                // Holding a key bound to a button makes the core write a tone, so the buffer has
                // nonzero samples before audio is disabled.
                Session.Xdotool("keydown a");
                try
                {
                    session.RunFor(300);
                    Assert.Contains(session.Field<int[]>("audioBuffer"), sample => sample != 0);
                    session.Click("Options", "Disable Audio");
                    session.RunFor(300);
                    // With audio disabled, every queued sample is zero even though the key is
                    // still held.
                    Assert.All(session.Field<int[]>("audioBuffer"), sample => Assert.Equal(0, sample));
                }
                finally
                {
                    Session.Xdotool("keyup a");
                }
            }
        }

        /// <summary>
        /// Answers the modal dialog of type T from a timer, which the dialog's own loop runs.
        /// </summary>
        private static void Answer<T>(Action<T> answer) where T : Form
        {
            // Timer resolves to the Windows Forms timer, whose Tick runs on the UI thread;
            // ShowDialog's modal loop keeps dispatching it while Click is blocked.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (sender, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                // On the first ticks the dialog may not exist or may not be shown yet, so the
                // timer keeps polling every 300 ms.
                if (dialog != null && dialog.Visible)
                {
                    // The timer is disposed before answering, so the handler cannot fire again
                    // while the dialog closes.
                    timer.Dispose();
                    answer(dialog);
                }
            };
            timer.Start();
        }

        private static Control Find(Form form, string name)
        {
            // Searches nested controls too; Single throws when the name matches no control or more
            // than one.
            return form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void PreferencesStoreThePathsOnOkOnly()
        {
            using (Session session = new Session())
            {
                string saves = Path.GetFullPath("OtherSaves");
                // The answer is registered before the click, because Click does not return until
                // the dialog has been answered.
                Answer<PrefrencesWindow>(dialog =>
                {
                    Assert.Equal(Path.GetFullPath("Saves"), Find(dialog, "txtSavePath").Text);
                    Find(dialog, "txtSavePath").Text = saves;
                    ((Button)Find(dialog, "btnOK")).PerformClick();
                });
                session.Click("Options", "Preferences");
                // OK stores the new path both in the settings and in the options given to the
                // core.
                Assert.Equal(saves, Config.Get("SavePath", null));
                Assert.Equal(saves, Session.CoreField<Emu.Options>("options").save_path);

                Answer<PrefrencesWindow>(dialog =>
                {
                    Find(dialog, "txtPifPath").Text = "elsewhere";
                    ((Button)Find(dialog, "btnCancel")).PerformClick();
                });
                session.Click("Options", "Preferences");
                // Cancel leaves the default pif path, the absolute path of pifdata.bin in the
                // working directory, in both the core and the settings.
                Assert.Equal(Path.GetFullPath("pifdata.bin"), Session.CoreField<Emu.Options>("options").pif_path);
                Assert.Equal(Path.GetFullPath("pifdata.bin"), Config.Get("PifPath", null));
            }
        }

        [Fact]
        public void AboutShowsTheNameAndVersionAndClosesWithOk()
        {
            using (Session session = new Session())
            {
                string shown = null;
                Answer<AboutWindow>(dialog =>
                {
                    shown = dialog.Text + " " + Find(dialog, "lblVersion").Text;
                    ((Button)Find(dialog, "btnOK")).PerformClick();
                });
                session.Click("Help", "About");
                // Application.ProductVersion is the program's own when Larper64.exe is what runs.
                string version = typeof(MainWindow).Assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).OfType<AssemblyInformationalVersionAttribute>().Single().InformationalVersion;
                Assert.Equal("About Larper64 Version " + version, shown);
                // After OK, no AboutWindow is left open.
                Assert.Empty(Application.OpenForms.OfType<AboutWindow>());
            }
        }

        [Fact]
        public void ExitWritesTheSettingsThatTheNextStartReads()
        {
            string folder;
            using (Session session = new Session())
            {
                folder = Directory.GetCurrentDirectory();
                session.Click("Options", "Window Size", "3x");
                session.Click("Options", "Video Filter", "Point");
                session.Click("Options", "Disable Audio");
                // The file is read only after Exit and the session's disposal.
                session.Click("File", "Exit");
            }
            string[] lines = File.ReadAllLines(Path.Combine(folder, "config.ini"));
            // Values are stored as text: the scale as a number, the filter by its enum name, and
            // the audio flag as True.
            Assert.Contains("WindowSize=3", lines);
            Assert.Contains("VideoFilter=Point", lines);
            Assert.Contains("AudioDisabled=True", lines);
            // Reusing the folder makes this start load the file written above, and the menus must
            // show the saved choices.
            using (Session session = new Session(folder))
            {
                Assert.Equal(new[] { "3x" }, Checked(session, "Options", "Window Size"));
                Assert.Equal(new[] { "Point" }, Checked(session, "Options", "Video Filter"));
                Assert.True(session.Item("Options", "Disable Audio").Checked);
            }
        }
    }
}
