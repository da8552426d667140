/*
 * Main window of an emulator front end that shows frames through OpenGL and plays sound through
 * OpenAL, driving the Emu class one frame at a time. Loading a ROM sets emuRunning. From then on
 * the Application.Idle handler calls RunFrame repeatedly: it polls the keyboard into inputs[0],
 * sends that to Emu, steps one frame, uploads the returned bitmap to a texture and queues the
 * returned sound. Waiting on the audio queue sets the playback speed. The flags emuRunning,
 * emuPaused and fastForward, plus the static clearScreen, are shared between the menu and key
 * handlers and the idle loop. Settings are read from Config at the end of OnLoad and written when
 * the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Audio.OpenAL;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;

namespace Larper64
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Set to 1 by resize and Power Off. While no game runs, the idle handler then clears the
        /// surface to black once and resets it to 0, so the last frame does not linger.
        /// </summary>
        private static int clearScreen = 1;

        /// <summary>
        /// True only between a successful ROM load and Power Off. It gates frame running, pausing
        /// and reset.
        /// </summary>
        private bool emuRunning;

        /// <summary>
        /// When set, UpdateAudio stops waiting for the audio queue to drain, so frames run as fast
        /// as the idle loop allows.
        /// </summary>
        private bool fastForward;

        private bool fullScreen;

        /// <summary>
        /// Changed only through SetPaused, which ignores requests while no game is running.
        /// </summary>
        private bool emuPaused;

        private bool audioDisabled;

        private VideoFilter videoFilter;

        private int windowScale;

        private Emu.Options emuOptions;

        /// <summary>
        /// A single 1024x1024 texture allocated once in OnLoad. Each frame is copied into its
        /// top-left corner, and the filter menu changes only its sampling parameters.
        /// </summary>
        private int texture;

        private int audioSource;

        private IntPtr audioDevice;

        private ContextHandle audioContext;

        /// <summary>
        /// Count of OpenAL buffers queued on audioSource and not yet unqueued. UpdateAudio keeps it
        /// below 3 before adding one.
        /// </summary>
        private int queueLength;

        private ToolStripMenuItem[] saveStateSlots = new ToolStripMenuItem[10];

        private ToolStripMenuItem[] loadStateSlots = new ToolStripMenuItem[10];

        /// <summary>
        /// Each int carries one stereo frame of two 16-bit samples, so 882 ints are 882 frames,
        /// which at 44100 Hz is 1/50 of a second.
        /// </summary>
        private int[] audioBuffer = new int[882];

        /// <summary>
        /// Only index 0 is filled and sent to Emu.
        /// </summary>
        private Emu.Input[] inputs = new Emu.Input[4];

        /// <summary>
        /// Each key owns one bit of inputs[0].buttons. ProcessInputs sets the bit while the key is
        /// held and clears it otherwise, so each bit value should appear only once here.
        /// </summary>
        private KeyBinding[] keyBindings = new KeyBinding[]
        {
new KeyBinding
{
key = Key.Enter,
button = 4096
},
new KeyBinding
{
key = Key.A,
button = 32768
},
new KeyBinding
{
key = Key.S,
button = 16384
},
new KeyBinding
{
key = Key.D,
button = 8192
},
new KeyBinding
{
key = Key.Q,
button = 16
},
new KeyBinding
{
key = Key.W,
button = 32
},
new KeyBinding
{
key = Key.I,
button = 8
},
new KeyBinding
{
key = Key.K,
button = 4
},
new KeyBinding
{
key = Key.J,
button = 2
},
new KeyBinding
{
key = Key.L,
button = 1
},
new KeyBinding
{
key = Key.Home,
button = 2048
},
new KeyBinding
{
key = Key.End,
button = 1024
},
new KeyBinding
{
key = Key.Delete,
button = 512
},
new KeyBinding
{
key = Key.PageDown,
button = 256
}
        };

        /// <summary>
        /// Order matters: ProcessInputs reads entries 0 and 1 as the vertical pair and entries 2
        /// and 3 as the horizontal pair, adding val to a centre of 128.
        /// </summary>
        private AnalogPad[] analogPad = new AnalogPad[]
        {
new AnalogPad
{
key = Key.Up,
val = 127
},
new AnalogPad
{
key = Key.Down,
val = -128
},
new AnalogPad
{
key = Key.Right,
val = 127
},
new AnalogPad
{
key = Key.Left,
val = -128
}
        };

        private ToolStripMenuItem mnuPreferences;

        private IContainer components;

        private GLControl glControl;

        private MenuStrip mnuMain;

        private ToolStripMenuItem mnuFile;

        private ToolStripMenuItem mnuExit;

        private Panel pnlGL;

        private ToolStripMenuItem mnuLoadRom;

        private OpenFileDialog openFileDialog;

        private ToolStripMenuItem mnuHelp;

        private ToolStripMenuItem mnuAbout;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem saveStateToolStripMenuItem;
        private ToolStripMenuItem loadStateToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem gameToolStripMenuItem;
        private ToolStripMenuItem mnuPause;
        private ToolStripMenuItem mnuReset;
        private ToolStripMenuItem mnuPowerCycle;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mnuPowerOff;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem mnuFastForward;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem mnuVideoFilter;
        private ToolStripMenuItem mnuVideoFilterPoint;
        private ToolStripMenuItem mnuVideoFilterBilinear;
        private ToolStripMenuItem mnuWindowSize;
        private ToolStripMenuItem mnuWinSize1x;
        private ToolStripMenuItem mnuWinSize2x;
        private ToolStripMenuItem mnuWinSize3x;
        private ToolStripMenuItem mnuWinSize4x;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem mnuFullscreen;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem mnuDisableAudio;
        private ToolStripSeparator toolStripMenuItem5;

        /// <summary>
        /// Only builds the controls; GL, audio and config setup wait for OnLoad.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
        }

        private void LoadConfig()
        {
            // bool.Parse and int.Parse below throw if a stored value is not a valid boolean or
            // integer.
            this.audioDisabled = bool.Parse(Config.Get("AudioDisabled", "False"));
            this.mnuDisableAudio.Checked = this.audioDisabled;
            // The stored filter is applied by calling its click handler, which sets the GL texture
            // parameters and the check mark. This needs the texture from OnLoad to exist already.
            Enum.TryParse<VideoFilter>(Config.Get("VideoFilter", "Bilinear"), out this.videoFilter);
            if (this.videoFilter == VideoFilter.Bilinear)
            {
                this.mnuVideoFilterBilinear_Click(this.mnuVideoFilterBilinear, EventArgs.Empty);
            }
            else
            {
                this.mnuVideoFilterPoint_Click(this.mnuVideoFilterPoint, EventArgs.Empty);
            }
            this.windowScale = int.Parse(Config.Get("WindowSize", "2"));
            // Finds the menu item whose text matches the scale, so 2 gives "2x". For a scale
            // outside 1 to 4 this is null: no item gets checked, but the window is still resized.
            ToolStripMenuItem windowSizeItem = this.mnuWindowSize.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(item => item.Text == this.windowScale + "x");
            this.SetWindowSize(windowSizeItem, this.windowScale);
            // Default paths sit under the current working directory.
            string path = Path.GetFullPath(".");
            this.emuOptions.pif_path = Config.Get("PifPath", path + "/pifdata.bin");
            this.emuOptions.state_path = Config.Get("StatePath", path + "/States");
            this.emuOptions.save_path = Config.Get("SavePath", path + "/Saves");
            this.emuOptions.cartdb_path = Config.Get("CartDB", path + "/SaveTypes.txt");
            // Only the state and save folders are created; the PIF and cart database entries name
            // files and are left as they are.
            if (!Directory.Exists(this.emuOptions.state_path))
            {
                Directory.CreateDirectory(this.emuOptions.state_path);
            }
            if (!Directory.Exists(this.emuOptions.save_path))
            {
                Directory.CreateDirectory(this.emuOptions.save_path);
            }
            // Emu receives the options only after all four paths are settled.
            Emu.SetConfig(this.emuOptions);
        }

        private void SaveConfig()
        {
            Config.SaveAll();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Frames are driven from Application.Idle rather than a timer. The GL calls below work
            // on the control's current context.
            Application.Idle += Application_Idle;
            this.glControl.KeyDown += this.glControl_KeyDown;
            this.glControl.KeyUp += this.glControl_KeyUp;
            this.glControl.Resize += this.glControl_Resize;
            GL.Disable(EnableCap.AlphaTest);
            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.PolygonSmooth);
            GL.Disable(EnableCap.StencilTest);
            GL.Enable(EnableCap.Texture2D);
            GL.ClearColor(Color.Black);
            this.texture = GL.GenTexture();
            GL.BindTexture(TextureTarget.Texture2D, this.texture);
            // Linear filtering matches the Bilinear filter; Point uses Nearest.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            // Storage is allocated with no data. RenderFrame later fills only the region a frame
            // covers, using the same BGRA format for each upload.
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba8, 1024, 1024, 0, PixelFormat.Bgra, PixelType.UnsignedInt8888Reversed, IntPtr.Zero);
            // Called directly so the projection and viewport are set before any Resize event
            // arrives.
            this.glControl_Resize(this.glControl, EventArgs.Empty);
            // Opens the default audio device and makes its context current. One source plays every
            // queued buffer.
            this.audioDevice = Alc.OpenDevice(null);
            this.audioContext = Alc.CreateContext(this.audioDevice, (int[])null);
            Alc.MakeContextCurrent(this.audioContext);
            this.audioSource = AL.GenSource();
            AL.Listener(ALListener3f.Position, 0f, 0f, 0f);
            AL.Listener(ALListener3f.Velocity, 0f, 0f, 0f);
            Vector3 value = new Vector3(0f, 0f, 0f);
            AL.Listener(ALListenerfv.Orientation, ref value, ref value);
            // Controller 0's status and pak fields are set once here; ProcessInputs later rewrites
            // only the buttons and analog axes.
            this.inputs[0].status = 1;
            this.inputs[0].pak = 1;
            Emu.SetInput(this.inputs[0]);
            this.emuRunning = false;
            this.fastForward = false;
            this.fullScreen = false;
            this.emuPaused = false;
            // LoadConfig comes last because it uses the texture, menus and window set up above.
            this.LoadConfig();
        }

        /// <summary>
        /// Together, TopMost, borderless and maximized cover the screen, and hiding the menu lets
        /// the docked GL panel fill it. Leaving restores a sizable normal window with the menu.
        /// </summary>
        private void EnterFullscreen(bool enter)
        {
            if (enter)
            {
                this.TopMost = true;
                this.FormBorderStyle = FormBorderStyle.None;
                this.WindowState = FormWindowState.Maximized;
                this.mnuMain.Hide();
            }
            else
            {
                this.TopMost = false;
                this.FormBorderStyle = FormBorderStyle.Sizable;
                this.WindowState = FormWindowState.Normal;
                this.mnuMain.Show();
            }
        }


        private void glControl_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Idle is detached first so no frame runs after the audio context is destroyed. The
        /// context is destroyed before its device is closed, and the configuration is written last.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Application.Idle -= Application_Idle;
            this.emuRunning = false;
            Alc.DestroyContext(this.audioContext);
            Alc.CloseDevice(this.audioDevice);
            this.SaveConfig();
            base.OnClosing(e);
        }

        /// <summary>
        /// IsIdle stays true while no window messages are waiting, so the loop runs frames back to
        /// back and returns to the message loop as soon as input or painting arrives. A paused game
        /// leaves the loop at once, so the last frame stays on screen. Refreshing the menu strip
        /// keeps it drawn while the loop holds the thread.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            if (this.emuRunning)
            {
                while (this.glControl.IsIdle)
                {
                    if (!this.emuPaused)
                    {
                        this.RunFrame();
                        this.glControl.SwapBuffers();
                        this.mnuMain.Refresh();
                        continue;
                    }
                    break;
                }
            }
            else if (clearScreen == 1)
            {
                // Runs only when no game is running and a clear was requested; resetting the flag
                // makes it happen once per request.
                GL.Clear(ClearBufferMask.ColorBufferBit);
                this.glControl.SwapBuffers();
                clearScreen = 0;
            }
        }

        private void glControl_Resize(object sender, EventArgs e)
        {
            GLControl control = sender as GLControl;
            // A zero height is raised to 1 so Ortho never receives an empty vertical range.
            if (control.ClientSize.Height == 0)
            {
                control.ClientSize = new Size(control.ClientSize.Width, 1);
            }
            // The projection maps one unit to one pixel with the origin at the bottom-left, and
            // RenderFrame's vertex coordinates rely on this. The clear flag is raised so the idle
            // handler blanks the resized surface when no game runs.
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.Ortho(0.0, control.ClientSize.Width, 0.0, control.ClientSize.Height, -1.0, 1.0);
            GL.Viewport(0, 0, this.ClientSize.Width, control.ClientSize.Height);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            clearScreen = 1;
        }

        /// <summary>
        /// KeyData includes modifiers, so these cases match only the bare keys; Shift+F11, for
        /// example, does nothing. Controller keys are not handled here, because ProcessInputs polls
        /// them each frame.
        /// </summary>
        private void glControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Back:
                    this.fastForward = !this.fastForward;
                    break;
                case Keys.F11:
                    this.fullScreen = !this.fullScreen;
                    this.EnterFullscreen(this.fullScreen);
                    break;
                case Keys.Pause:
                    this.SetPaused(!this.emuPaused);
                    break;
            }
        }

        /// <summary>
        /// Input is sent before Emu.RunFrame so the frame sees it. The output pointers are read
        /// after the frame and used at once, video first, then audio, because UpdateAudio can
        /// block.
        /// </summary>
        private unsafe void RunFrame()
        {
            this.ProcessInputs();
            Emu.SetInput(this.inputs[0]);
            Emu.RunFrame(0);
            Emu.Bitmap* bitmapPointer;
            Emu.Sound* soundPointer;
            Emu.GetOutput(out bitmapPointer, out soundPointer);
            this.RenderFrame(bitmapPointer);
            this.UpdateAudio(soundPointer);
        }

        /// <summary>
        /// Width and height must be at most 1024 to fit the texture. For a 640x480 frame, right =
        /// 0.625 and bottom = 0.46875, and the quad stretches that region over the whole control
        /// whatever its aspect ratio.
        /// </summary>
        private unsafe void RenderFrame(Emu.Bitmap* bitmap)
        {
            GL.BindTexture(TextureTarget.Texture2D, this.texture);
            GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, bitmap->width, bitmap->height, PixelFormat.Bgra, PixelType.UnsignedInt8888Reversed, (IntPtr)bitmap->pixels);
            // The frame fills the top-left corner of the 1024x1024 texture. Its first row is the top
            // of the picture, so t = 0 goes to the top edge of the pixel-unit ortho.
            float right = bitmap->width / 1024f;
            float bottom = bitmap->height / 1024f;
            GL.Begin(PrimitiveType.Quads);
            GL.TexCoord2(0f, bottom);
            GL.Vertex2(0, 0);
            GL.TexCoord2(right, bottom);
            GL.Vertex2(this.glControl.ClientSize.Width, 0);
            GL.TexCoord2(right, 0f);
            GL.Vertex2(this.glControl.ClientSize.Width, this.glControl.ClientSize.Height);
            GL.TexCoord2(0f, 0f);
            GL.Vertex2(0, this.glControl.ClientSize.Height);
            GL.End();
        }

        /// <summary>
        /// Analog axes restart at 128 on each call, so they return to centre when keys are
        /// released; Up alone gives analog_y = 128 + 127 = 255. Buttons persist in inputs[0]
        /// between frames and are set or cleared bit by bit from the polled keyboard state.
        /// </summary>
        private void ProcessInputs()
        {
            this.inputs[0].analog_x = 128;
            this.inputs[0].analog_y = 128;
            KeyboardState keyboardState = Keyboard.GetState();
            for (int i = 0; i < this.keyBindings.Length; i++)
            {
                if (keyboardState.IsKeyDown(this.keyBindings[i].key))
                {
                    this.inputs[0].buttons |= this.keyBindings[i].button;
                }
                else
                {
                    // The complement is cast to ushort so only this binding's bit is cleared.
                    this.inputs[0].buttons &= (ushort)(~this.keyBindings[i].button);
                }
            }
            // Pass j = 0 pairs Up with Right, and j = 1 pairs Down with Left, so both axes are
            // covered in two passes.
            for (int j = 0; j < 2; j++)
            {
                if (keyboardState.IsKeyDown(this.analogPad[j].key))
                {
                    this.inputs[0].analog_y += (byte)this.analogPad[j].val;
                }
                if (keyboardState.IsKeyDown(this.analogPad[j + 2].key))
                {
                    this.inputs[0].analog_x += (byte)this.analogPad[j + 2].val;
                }
            }
        }

        /// <summary>
        /// Finished buffers are unqueued and deleted. Unless fast-forwarding, the method keeps
        /// polling until fewer than 3 remain, which paces emulation to audio playback. At most one
        /// new buffer is queued per call.
        /// </summary>
        private unsafe void UpdateAudio(Emu.Sound* sound)
        {
            int processed = 0;
            int buffer = 0;
            while (true)
            {
                AL.GetSource(this.audioSource, ALGetSourcei.BuffersProcessed, out processed);
                while (processed-- > 0)
                {
                    AL.SourceUnqueueBuffers(this.audioSource, 1, ref buffer);
                    AL.DeleteBuffer(buffer);
                    this.queueLength--;
                }
                if (this.queueLength < 3 || this.fastForward)
                {
                    break;
                }
            }
            // When fast-forwarding with a full queue, nothing is queued, so this frame's sound is
            // dropped.
            if (this.queueLength < 3)
            {
                if (!this.audioDisabled)
                {
                    // buffer_size counts 16-bit samples: 1764 samples copy 882 ints here and
                    // upload 3528 bytes below, so it is expected not to exceed 1764. Each source
                    // slot is zeroed after it is read.
                    for (int i = 0; i < sound->buffer_size / 2; i++)
                    {
                        this.audioBuffer[i] = sound->sound_buffer[i];
                        sound->sound_buffer[i] = 0;
                    }
                }
                else
                {
                    // With audio disabled, a silent buffer is still queued, so the pacing above
                    // keeps working.
                    Array.Clear(this.audioBuffer, 0, this.audioBuffer.Length);
                }
                buffer = AL.GenBuffer();
                AL.BufferData(buffer, ALFormat.Stereo16, this.audioBuffer, sound->buffer_size * 2, 44100);
                AL.SourceQueueBuffer(this.audioSource, buffer);
                this.queueLength++;
            }
            // Restarts the source if it has stopped, as an OpenAL source does once it runs out of
            // queued buffers.
            if (AL.GetSourceState(this.audioSource) != ALSourceState.Playing)
            {
                AL.SourcePlay(this.audioSource);
            }
        }

        /// <summary>
        /// Ignoring the request when no game runs means emuPaused cannot be set before a ROM is
        /// loaded.
        /// </summary>
        private void SetPaused(bool pause)
        {
            if (this.emuRunning)
            {
                this.emuPaused = pause;
            }
        }

        /// <summary>
        /// Gives radio-button behaviour: every item under the clicked item's parent is unchecked,
        /// then the clicked one is checked, whatever CheckOnClick did. A sender that is not a menu
        /// item, including null, is ignored; the parent must be a ToolStripMenuItem.
        /// </summary>
        private void SetMenuCheckMark(object sender)
        {
            if (sender is ToolStripMenuItem toolStripMenuItem)
            {
                ((ToolStripMenuItem)toolStripMenuItem.OwnerItem).DropDownItems.OfType<ToolStripMenuItem>().ToList().ForEach(delegate (ToolStripMenuItem item)
                 {
                     item.Checked = false;
                 });
                toolStripMenuItem.Checked = true;
            }
        }

        /// <summary>
        /// The game area is 320x240 times scale, plus the panel's top offset for the menu. Scale 2
        /// gives 640 by 480 + 24 = 504, the designer's starting size. The scale is stored in Config
        /// at once.
        /// </summary>
        private void SetWindowSize(object sender, int scale)
        {
            this.SetMenuCheckMark(sender);
            this.ClientSize = new Size(320 * scale, 240 * scale + this.pnlGL.Top);
            Config.Set("WindowSize", scale.ToString());
        }

        /// <summary>
        /// Emu is initialized before the window exists and shut down after the message loop ends.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Emu.Initialize();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
            Emu.Shutdown();
            // This ends OpenTK's keyboard input thread, which would otherwise keep the process alive.
            OpenTK.Toolkit.Init().Dispose();
        }

        /// <summary>
        /// Close runs OnClosing's teardown and saves the configuration before the application loop
        /// is told to exit.
        /// </summary>
        private void mnuExit_Click(object sender, EventArgs e)
        {
            this.Close();
            Application.Exit();
        }

        /// <summary>
        /// Any running game is shut down before the new ROM loads. emuRunning turns true only on
        /// success, which starts frames on the next idle.
        /// </summary>
        private void mnuLoadRom_Click(object sender, EventArgs e)
        {
            if (this.openFileDialog.ShowDialog() == DialogResult.OK)
            {
                Emu.Shutdown();
                // A result of zero or less means the load failed, and nothing is left running, as
                // after Power Off.
                if (Emu.LoadRom(this.openFileDialog.FileName) <= 0)
                {
                    this.mnuPowerOff_Click(sender, e);
                    MessageBox.Show(this, "Error loading ROM", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    this.emuRunning = true;
                }
            }
            // Under Mono a closed modal dialog leaves no control focused, so the GL surface takes
            // the focus back for the Pause, Backspace and F11 keys.
            this.glControl.Focus();
        }

        private void mnuAbout_Click(object sender, EventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.ShowDialog();
            this.glControl.Focus();
        }

        private void mnuPause_Click(object sender, EventArgs e)
        {
            this.SetPaused(!this.emuPaused);
        }

        /// <summary>
        /// Toggles the same flag as Backspace does in glControl_KeyDown.
        /// </summary>
        private void mnuFastForward_Click(object sender, EventArgs e)
        {
            this.fastForward = !this.fastForward;
        }

        /// <summary>
        /// Shares fullScreen with F11, so both stay in step.
        /// </summary>
        private void mnuFullscreen_Click(object sender, EventArgs e)
        {
            this.fullScreen = !this.fullScreen;
            this.EnterFullscreen(this.fullScreen);
        }

        /// <summary>
        /// SetPaused(false) runs while emuRunning is still true; in the other order the pause flag
        /// would carry over to the next game. The clear flag blanks the surface on the next idle.
        /// </summary>
        private void mnuPowerOff_Click(object sender, EventArgs e)
        {
            Emu.Shutdown();
            this.SetPaused(false);
            this.emuRunning = false;
            clearScreen = 1;
        }

        /// <summary>
        /// Nearest sampling on both filters gives sharp pixels. The choice is stored as the enum
        /// name, which LoadConfig parses back.
        /// </summary>
        private void mnuVideoFilterPoint_Click(object sender, EventArgs e)
        {
            this.SetMenuCheckMark(sender);
            GL.BindTexture(TextureTarget.Texture2D, this.texture);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
            this.videoFilter = VideoFilter.Point;
            Config.Set("VideoFilter", this.videoFilter.ToString());
        }

        private void mnuVideoFilterBilinear_Click(object sender, EventArgs e)
        {
            this.SetMenuCheckMark(sender);
            GL.BindTexture(TextureTarget.Texture2D, this.texture);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            this.videoFilter = VideoFilter.Bilinear;
            Config.Set("VideoFilter", this.videoFilter.ToString());
        }

        /// <summary>
        /// Ignored when no game is running.
        /// </summary>
        private void mnuReset_Click(object sender, EventArgs e)
        {
            if (this.emuRunning)
            {
                Emu.Reset();
            }
        }

        private void mnuPowerCycle_Click(object sender, EventArgs e)
        {
            if (this.emuRunning)
            {
                Emu.Reset();
            }
        }

        /// <summary>
        /// CheckOnClick flips the check mark and this handler flips the flag; they stay in step
        /// because LoadConfig sets both to the same value at start. UpdateAudio reads the flag on
        /// the next frame.
        /// </summary>
        private void mnuDisableAudio_Click(object sender, EventArgs e)
        {
            this.audioDisabled = !this.audioDisabled;
            Config.Set("AudioDisabled", this.audioDisabled.ToString());
        }

        /// <summary>
        /// The four size handlers differ only in the scale they pass.
        /// </summary>
        private void mnuWinSize1x_Click(object sender, EventArgs e)
        {
            this.SetWindowSize(sender, 1);
        }

        public void mnuWinSize2x_Click(object sender, EventArgs e)
        {
            this.SetWindowSize(sender, 2);
        }

        private void mnuWinSize3x_Click(object sender, EventArgs e)
        {
            this.SetWindowSize(sender, 3);
        }

        private void mnuWinSize4x_Click(object sender, EventArgs e)
        {
            this.SetWindowSize(sender, 4);
        }

        /// <summary>
        /// The dialog starts from the current paths. Only on OK are they copied back, written to
        /// Config and pushed to Emu. The GL control takes focus again for the hotkeys.
        /// </summary>
        private void mnuPreferences_Click(object sender, EventArgs e)
        {
            PrefrencesWindow prefrencesWindow = new PrefrencesWindow(this.emuOptions.pif_path, this.emuOptions.state_path, this.emuOptions.save_path, this.emuOptions.cartdb_path);
            prefrencesWindow.ShowDialog();
            this.glControl.Focus();
            if (prefrencesWindow.DialogResult == DialogResult.OK)
            {
                this.emuOptions.pif_path = prefrencesWindow.pifPath;
                this.emuOptions.state_path = prefrencesWindow.statePath;
                this.emuOptions.save_path = prefrencesWindow.savePath;
                this.emuOptions.cartdb_path = prefrencesWindow.cartdbPath;
                Config.Set("PifPath", this.emuOptions.pif_path);
                Config.Set("StatePath", this.emuOptions.state_path);
                Config.Set("SavePath", this.emuOptions.save_path);
                Config.Set("CartDB", this.emuOptions.cartdb_path);
                Emu.SetConfig(this.emuOptions);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menu tree and a black panel holding the GL control, both docked so the GL
        /// surface fills the area below the menu. VSync is off, leaving frame pacing to
        /// UpdateAudio. The window icon is set only when not running under Mono.
        /// </summary>
        private void InitializeComponent()
        {
            this.mnuMain = new System.Windows.Forms.MenuStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLoadRom = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveStateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadStateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.gameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPause = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuReset = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPowerCycle = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPowerOff = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFastForward = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuVideoFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuVideoFilterPoint = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuVideoFilterBilinear = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWindowSize = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWinSize1x = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWinSize2x = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWinSize3x = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWinSize4x = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuFullscreen = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuDisableAudio = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPreferences = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlGL = new System.Windows.Forms.Panel();
            this.glControl = new OpenTK.GLControl();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.mnuMain.SuspendLayout();
            this.pnlGL.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.gameToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.mnuHelp});
            this.mnuMain.Location = new System.Drawing.Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Size = new System.Drawing.Size(640, 24);
            this.mnuMain.TabIndex = 0;
            this.mnuMain.Text = "menuStrip1";
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuLoadRom,
            this.toolStripMenuItem1,
            this.saveStateToolStripMenuItem,
            this.loadStateToolStripMenuItem,
            this.toolStripMenuItem2,
            this.mnuExit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Size = new System.Drawing.Size(37, 20);
            this.mnuFile.Text = "File";
            // 
            // mnuLoadRom
            // 
            this.mnuLoadRom.Name = "mnuLoadRom";
            this.mnuLoadRom.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control)));
            this.mnuLoadRom.Size = new System.Drawing.Size(180, 22);
            this.mnuLoadRom.Text = "Load ROM";
            this.mnuLoadRom.Click += new System.EventHandler(this.mnuLoadRom_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(177, 6);
            // 
            // saveStateToolStripMenuItem
            // 
            this.saveStateToolStripMenuItem.Enabled = false;
            this.saveStateToolStripMenuItem.Name = "saveStateToolStripMenuItem";
            this.saveStateToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.saveStateToolStripMenuItem.Text = "Save State";
            // 
            // loadStateToolStripMenuItem
            // 
            this.loadStateToolStripMenuItem.Enabled = false;
            this.loadStateToolStripMenuItem.Name = "loadStateToolStripMenuItem";
            this.loadStateToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.loadStateToolStripMenuItem.Text = "Load State";
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(177, 6);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new System.Drawing.Size(180, 22);
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // gameToolStripMenuItem
            // 
            this.gameToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuPause,
            this.mnuReset,
            this.mnuPowerCycle,
            this.toolStripSeparator1,
            this.mnuPowerOff});
            this.gameToolStripMenuItem.Name = "gameToolStripMenuItem";
            this.gameToolStripMenuItem.Size = new System.Drawing.Size(50, 20);
            this.gameToolStripMenuItem.Text = "Game";
            // 
            // mnuPause
            // 
            this.mnuPause.Name = "mnuPause";
            this.mnuPause.ShortcutKeyDisplayString = "Pause";
            this.mnuPause.Size = new System.Drawing.Size(179, 22);
            this.mnuPause.Text = "Pause";
            this.mnuPause.Click += new System.EventHandler(this.mnuPause_Click);
            // 
            // mnuReset
            // 
            this.mnuReset.Name = "mnuReset";
            this.mnuReset.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Control)));
            this.mnuReset.Size = new System.Drawing.Size(179, 22);
            this.mnuReset.Text = "Reset";
            this.mnuReset.Click += new System.EventHandler(this.mnuReset_Click);
            // 
            // mnuPowerCycle
            // 
            this.mnuPowerCycle.Name = "mnuPowerCycle";
            this.mnuPowerCycle.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.T | System.Windows.Forms.Keys.Control)));
            this.mnuPowerCycle.Size = new System.Drawing.Size(179, 22);
            this.mnuPowerCycle.Text = "Power Cycle";
            this.mnuPowerCycle.Click += new System.EventHandler(this.mnuPowerCycle_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(176, 6);
            // 
            // mnuPowerOff
            // 
            this.mnuPowerOff.Name = "mnuPowerOff";
            this.mnuPowerOff.Size = new System.Drawing.Size(179, 22);
            this.mnuPowerOff.Text = "Power Off";
            this.mnuPowerOff.Click += new System.EventHandler(this.mnuPowerOff_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFastForward,
            this.toolStripMenuItem3,
            this.mnuVideoFilter,
            this.mnuWindowSize,
            this.toolStripMenuItem4,
            this.mnuDisableAudio,
            this.toolStripMenuItem5,
            this.mnuPreferences});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.optionsToolStripMenuItem.Text = "Options";
            // 
            // mnuFastForward
            // 
            this.mnuFastForward.Name = "mnuFastForward";
            this.mnuFastForward.ShortcutKeyDisplayString = "Backspace";
            this.mnuFastForward.Size = new System.Drawing.Size(203, 22);
            this.mnuFastForward.Text = "Fast Forward";
            this.mnuFastForward.Click += new System.EventHandler(this.mnuFastForward_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(200, 6);
            // 
            // mnuVideoFilter
            // 
            this.mnuVideoFilter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuVideoFilterPoint,
            this.mnuVideoFilterBilinear});
            this.mnuVideoFilter.Name = "mnuVideoFilter";
            this.mnuVideoFilter.Size = new System.Drawing.Size(203, 22);
            this.mnuVideoFilter.Text = "Video Filter";
            // 
            // mnuVideoFilterPoint
            // 
            this.mnuVideoFilterPoint.CheckOnClick = true;
            this.mnuVideoFilterPoint.Name = "mnuVideoFilterPoint";
            this.mnuVideoFilterPoint.Size = new System.Drawing.Size(113, 22);
            this.mnuVideoFilterPoint.Text = "Point";
            this.mnuVideoFilterPoint.Click += new System.EventHandler(this.mnuVideoFilterPoint_Click);
            // 
            // mnuVideoFilterBilinear
            // 
            this.mnuVideoFilterBilinear.CheckOnClick = true;
            this.mnuVideoFilterBilinear.Name = "mnuVideoFilterBilinear";
            this.mnuVideoFilterBilinear.Size = new System.Drawing.Size(113, 22);
            this.mnuVideoFilterBilinear.Text = "Bilinear";
            this.mnuVideoFilterBilinear.Click += new System.EventHandler(this.mnuVideoFilterBilinear_Click);
            // 
            // mnuWindowSize
            // 
            this.mnuWindowSize.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuWinSize1x,
            this.mnuWinSize2x,
            this.mnuWinSize3x,
            this.mnuWinSize4x,
            this.toolStripSeparator2,
            this.mnuFullscreen});
            this.mnuWindowSize.Name = "mnuWindowSize";
            this.mnuWindowSize.Size = new System.Drawing.Size(203, 22);
            this.mnuWindowSize.Text = "Window Size";
            // 
            // mnuWinSize1x
            // 
            this.mnuWinSize1x.CheckOnClick = true;
            this.mnuWinSize1x.Name = "mnuWinSize1x";
            this.mnuWinSize1x.Size = new System.Drawing.Size(152, 22);
            this.mnuWinSize1x.Text = "1x";
            this.mnuWinSize1x.Click += new System.EventHandler(this.mnuWinSize1x_Click);
            // 
            // mnuWinSize2x
            // 
            this.mnuWinSize2x.CheckOnClick = true;
            this.mnuWinSize2x.Name = "mnuWinSize2x";
            this.mnuWinSize2x.Size = new System.Drawing.Size(152, 22);
            this.mnuWinSize2x.Text = "2x";
            this.mnuWinSize2x.Click += new System.EventHandler(this.mnuWinSize2x_Click);
            // 
            // mnuWinSize3x
            // 
            this.mnuWinSize3x.CheckOnClick = true;
            this.mnuWinSize3x.Name = "mnuWinSize3x";
            this.mnuWinSize3x.Size = new System.Drawing.Size(152, 22);
            this.mnuWinSize3x.Text = "3x";
            this.mnuWinSize3x.Click += new System.EventHandler(this.mnuWinSize3x_Click);
            // 
            // mnuWinSize4x
            // 
            this.mnuWinSize4x.CheckOnClick = true;
            this.mnuWinSize4x.Name = "mnuWinSize4x";
            this.mnuWinSize4x.Size = new System.Drawing.Size(152, 22);
            this.mnuWinSize4x.Text = "4x";
            this.mnuWinSize4x.Click += new System.EventHandler(this.mnuWinSize4x_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(149, 6);
            // 
            // mnuFullscreen
            // 
            this.mnuFullscreen.Name = "mnuFullscreen";
            this.mnuFullscreen.ShortcutKeyDisplayString = "F11";
            this.mnuFullscreen.Size = new System.Drawing.Size(152, 22);
            this.mnuFullscreen.Text = "Fullscreen";
            this.mnuFullscreen.Click += new System.EventHandler(this.mnuFullscreen_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(200, 6);
            // 
            // mnuDisableAudio
            // 
            this.mnuDisableAudio.CheckOnClick = true;
            this.mnuDisableAudio.Name = "mnuDisableAudio";
            this.mnuDisableAudio.Size = new System.Drawing.Size(203, 22);
            this.mnuDisableAudio.Text = "Disable Audio";
            this.mnuDisableAudio.Click += new System.EventHandler(this.mnuDisableAudio_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(200, 6);
            // 
            // mnuPreferences
            // 
            this.mnuPreferences.Name = "mnuPreferences";
            this.mnuPreferences.Size = new System.Drawing.Size(203, 22);
            this.mnuPreferences.Text = "Preferences";
            this.mnuPreferences.Click += new System.EventHandler(this.mnuPreferences_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAbout});
            this.mnuHelp.Name = "mnuHelp";
            this.mnuHelp.Size = new System.Drawing.Size(44, 20);
            this.mnuHelp.Text = "Help";
            // 
            // mnuAbout
            // 
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Size = new System.Drawing.Size(107, 22);
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // pnlGL
            // 
            this.pnlGL.BackColor = System.Drawing.Color.Black;
            this.pnlGL.Controls.Add(this.glControl);
            this.pnlGL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlGL.Location = new System.Drawing.Point(0, 24);
            this.pnlGL.Name = "pnlGL";
            this.pnlGL.Size = new System.Drawing.Size(640, 480);
            this.pnlGL.TabIndex = 1;
            // 
            // glControl
            // 
            this.glControl.BackColor = System.Drawing.Color.Black;
            this.glControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.glControl.Location = new System.Drawing.Point(0, 0);
            this.glControl.Name = "glControl";
            this.glControl.Size = new System.Drawing.Size(640, 480);
            this.glControl.TabIndex = 0;
            this.glControl.VSync = false;
            // 
            // MainWindow
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Gray;
            this.ClientSize = new System.Drawing.Size(640, 504);
            this.Controls.Add(this.pnlGL);
            this.Controls.Add(this.mnuMain);
            this.MainMenuStrip = this.mnuMain;
            this.Name = "MainWindow";
            this.Text = "Larper64";
            if (System.Type.GetType("Mono.Runtime") == null) this.Icon = Properties.Resources.n64;
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            this.pnlGL.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
