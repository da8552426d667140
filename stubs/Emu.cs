// Stand-in for the native N64 emulator core. It is not an emulator: it holds only the members
// that MainWindow calls, checks that a file is an N64 ROM, and makes a picture and a sound from
// the ROM's bytes and the controller input so that the front end can be run and tried.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Larper64
{
    public static unsafe class Emu
    {
        private const int Width = 320;

        private const int Height = 240;

        /// <summary>
        /// 1470 16-bit samples are 735 stereo frames, one 60th of a second at 44100 Hz.
        /// </summary>
        private const int SamplesPerFrame = 1470;

        private static Bitmap* bitmap;

        private static Sound* sound;

        private static Options options;

        private static Input input;

        private static byte[] rom;

        private static int frameCount;

        private static int samplesPlayed;

        public struct Options
        {
            public string pif_path;

            public string state_path;

            public string save_path;

            public string cartdb_path;
        }

        public struct Input
        {
            public int status;

            public int pak;

            public ushort buttons;

            public byte analog_x;

            public byte analog_y;
        }

        /// <summary>
        /// One frame of 32-bit pixels, read as Bgra with UnsignedInt8888Reversed. The first row is
        /// the top of the picture.
        /// </summary>
        public struct Bitmap
        {
            public int width;

            public int height;

            public uint* pixels;
        }

        /// <summary>
        /// buffer_size counts 16-bit samples; each int of sound_buffer packs a left and a right one.
        /// </summary>
        public struct Sound
        {
            public int buffer_size;

            public int* sound_buffer;
        }

        public static void Initialize()
        {
            Emu.bitmap = (Bitmap*)Marshal.AllocHGlobal(sizeof(Bitmap));
            Emu.bitmap->width = Width;
            Emu.bitmap->height = Height;
            Emu.bitmap->pixels = (uint*)Marshal.AllocHGlobal(Width * Height * 4);
            Emu.sound = (Sound*)Marshal.AllocHGlobal(sizeof(Sound));
            Emu.sound->buffer_size = SamplesPerFrame;
            Emu.sound->sound_buffer = (int*)Marshal.AllocHGlobal(SamplesPerFrame * 2);
        }

        public static void Shutdown()
        {
            Emu.rom = null;
        }

        public static void SetConfig(Options options)
        {
            Emu.options = options;
        }

        public static void SetInput(Input input)
        {
            Emu.input = input;
        }

        /// <summary>
        /// Returns the ROM's length, or 0 when the file is missing or has no N64 header in any of
        /// its three byte orders.
        /// </summary>
        public static int LoadRom(string path)
        {
            byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            if (data.Length < 4 || Array.IndexOf(new uint[] { 0x80371240, 0x37804012, 0x40123780 }, (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3])) < 0)
            {
                return 0;
            }
            Emu.rom = data;
            Emu.frameCount = 0;
            return data.Length;
        }

        public static void Reset()
        {
            Emu.frameCount = 0;
        }

        /// <summary>
        /// Draws the ROM's bytes scrolled by the frame count, a mark where the stick points and a
        /// square for each held button, and writes a tone while any button is held. The stand-in
        /// ignores mode.
        /// </summary>
        public static void RunFrame(int mode)
        {
            for (int i = 0; i < Width * Height; i++)
            {
                uint value = Emu.rom[(i + Emu.frameCount * Width) % Emu.rom.Length];
                Emu.bitmap->pixels[i] = 0xFF000000 | value << 16 | (value ^ 0x55) << 8 | (value ^ 0xAA);
            }
            int x = (Emu.input.analog_x - 128) * (Width / 2 - 4) / 128 + Width / 2;
            int y = Height / 2 - (Emu.input.analog_y - 128) * (Height / 2 - 4) / 128;
            Emu.FillSquare(x - 4, y - 4, 8, 0xFFFFFFFF);
            for (int bit = 0; bit < 16; bit++)
            {
                if ((Emu.input.buttons & (1 << bit)) != 0)
                {
                    Emu.FillSquare(bit * 20 + 2, Height - 18, 16, 0xFFFFFF00);
                }
            }
            for (int i = 0; i < SamplesPerFrame / 2; i++)
            {
                // A 441 Hz square wave: 50 stereo frames up, 50 down.
                short sample = Emu.input.buttons == 0 ? (short)0 : (short)((Emu.samplesPlayed + i) / 50 % 2 == 0 ? 8000 : -8000);
                Emu.sound->sound_buffer[i] = (ushort)sample | sample << 16;
            }
            Emu.samplesPlayed += SamplesPerFrame / 2;
            Emu.frameCount++;
        }

        public static void GetOutput(out Bitmap* bitmap, out Sound* sound)
        {
            bitmap = Emu.bitmap;
            sound = Emu.sound;
        }

        private static void FillSquare(int left, int top, int size, uint color)
        {
            for (int y = Math.Max(top, 0); y < Math.Min(top + size, Height); y++)
            {
                for (int x = Math.Max(left, 0); x < Math.Min(left + size, Width); x++)
                {
                    Emu.bitmap->pixels[y * Width + x] = color;
                }
            }
        }
    }
}
