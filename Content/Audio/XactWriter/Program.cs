using System;
using System.IO;
using System.Text;

namespace Swarm.XactWriter
{
    /// <summary>
    /// Writes the game's placeholder XACT files into the folder given as the first argument, in the
    /// binary layout that MonoGame's AudioEngine, WaveBank and SoundBank read (little endian):
    /// Swarm.xgs (global settings: the categories Default, Effect, Music and Voices, and the cue
    /// variables Distance and OrientationAngle that Cue.Apply3D sets), SwarmWaves.xwb (one silent
    /// 16-bit mono PCM wave of 0.2 s) and SwarmSounds.xsb (one simple cue per SoundTrack name but
    /// Count, each with a sound of its own that plays that wave in its category). Fields the readers
    /// skip (checksums, time stamps, name hash tables) are written as zero.
    /// </summary>
    public static class Program
    {
        private const ushort ToolVersion = 46;
        private const string WaveBankName = "SwarmWaves";
        private const int SampleRate = 22050;
        private const int SampleCount = SampleRate / 5;
        private const int BytesPerSample = 2;

        private static readonly string[] categories = { "Default", "Effect", "Music", "Voices" };
        private const ushort EffectCategory = 1;
        private const ushort MusicCategory = 2;
        private const ushort VoicesCategory = 3;

        private static readonly SoundTrack[] songs =
        {
            SoundTrack.FightSong1, SoundTrack.FightSong2, SoundTrack.FightSong3,
            SoundTrack.MainMenuSong, SoundTrack.SlowChill,
        };
        private static readonly string[] voicePrefixes = { "Jonny", "Dispatch", "Crush_" };

        /// <summary>XACT's volume byte for 0 dB (full volume).</summary>
        private const byte ZeroDecibels = 0xb4;

        public static void Main(string[] args)
        {
            string folder = args[0];
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "Swarm.xgs"), WriteGlobalSettings());
            File.WriteAllBytes(Path.Combine(folder, "SwarmWaves.xwb"), WriteWaveBank());
            File.WriteAllBytes(Path.Combine(folder, "SwarmSounds.xsb"), WriteSoundBank());
        }

        private static byte[] WriteGlobalSettings()
        {
            const int HeaderSize = 77;
            const int CategorySize = 10;
            const int VariableSize = 13;
            string[] variables = { "Distance", "OrientationAngle" };
            float[] maxima = { float.MaxValue, 180.0f };

            int categoriesOffset = HeaderSize;
            int variablesOffset = categoriesOffset + categories.Length * CategorySize;
            int categoryNamesOffset = variablesOffset + variables.Length * VariableSize;
            int variableNamesOffset = categoryNamesOffset + NameTableLength(categories);

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("XGSF"));
            writer.Write(ToolVersion);
            writer.Write((ushort)42);               // format version
            writer.Write((ushort)0);                // checksum
            writer.Write(0L);                       // last modified
            writer.Write((byte)1);                  // platform
            writer.Write((ushort)categories.Length);
            writer.Write((ushort)variables.Length);
            writer.Write(0);                        // two unknown shorts
            writer.Write((ushort)0);                // RPC curves
            writer.Write((ushort)0);                // DSP presets
            writer.Write((ushort)0);                // DSP parameters
            writer.Write(categoriesOffset);
            writer.Write(variablesOffset);
            writer.Write(0L);                       // category name index and the table before it
            writer.Write(0L);                       // variable name index and the table before it
            writer.Write(categoryNamesOffset);
            writer.Write(variableNamesOffset);
            writer.Write(0);                        // RPC curves offset
            writer.Write(0L);                       // DSP presets and parameters offsets

            for (int i = 0; i < categories.Length; i++)
            {
                writer.Write((byte)0xff);           // no instance limit
                writer.Write((ushort)0);            // fade in, ms
                writer.Write((ushort)0);            // fade out, ms
                writer.Write((byte)0);              // instance behaviour and crossfade
                writer.Write((ushort)0xffff);       // parent category: none
                writer.Write(ZeroDecibels);
                writer.Write((byte)(i == MusicCategory ? 0x3 : 0x2)); // public; Music is background music
            }
            for (int i = 0; i < variables.Length; i++)
            {
                writer.Write((byte)0x0d);           // public, cue instance, reserved
                writer.Write(0.0f);                 // initial value
                writer.Write(0.0f);                 // minimum
                writer.Write(maxima[i]);
            }
            WriteNames(writer, categories);
            WriteNames(writer, variables);
            return stream.ToArray();
        }

        private static byte[] WriteWaveBank()
        {
            const int HeaderSize = 52;
            const int BankDataSize = 96;
            const int EntrySize = 24;
            const int WaveLength = SampleCount * BytesPerSample;
            int entriesOffset = HeaderSize + BankDataSize;
            int waveOffset = entriesOffset + EntrySize;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("WBND"));
            writer.Write(46);                       // content version
            writer.Write(44);                       // header version
            WriteSegment(writer, HeaderSize, BankDataSize);
            WriteSegment(writer, entriesOffset, EntrySize);
            WriteSegment(writer, 0, 0);             // seek tables
            WriteSegment(writer, 0, 0);             // entry names
            WriteSegment(writer, waveOffset, WaveLength);

            writer.Write(0);                        // flags: in-memory bank, no names, not compact
            writer.Write(1);                        // entries
            WriteFixedName(writer, WaveBankName);
            writer.Write(EntrySize);
            writer.Write(0);                        // entry name size
            writer.Write(4);                        // alignment
            writer.Write(0);                        // compact format
            writer.Write(0L);                       // build time

            int format = 0                          // PCM
                | 1 << 2                            // channels
                | SampleRate << 5
                | BytesPerSample << 23              // block alignment
                | 1 << 31;                          // 16 bits a sample
            writer.Write(SampleCount << 4);         // duration in samples, above 4 flag bits
            writer.Write(format);
            writer.Write(0);                        // play region offset
            writer.Write(WaveLength);
            writer.Write(0);                        // loop start
            writer.Write(0);                        // loop length

            writer.Write(new byte[WaveLength]);     // silence
            return stream.ToArray();
        }

        private static byte[] WriteSoundBank()
        {
            const int HeaderSize = 138;
            const int WaveBankNameSize = 64;
            const int SoundSize = 12;
            const int SimpleCueSize = 5;

            string[] cues = new string[(int)SoundTrack.Count];
            for (int i = 0; i < cues.Length; i++)
            {
                cues[i] = ((SoundTrack)i).ToString();
            }
            int soundsOffset = HeaderSize + WaveBankNameSize;
            int simpleCuesOffset = soundsOffset + cues.Length * SoundSize;
            int cueNamesOffset = simpleCuesOffset + cues.Length * SimpleCueSize;

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("SDBK"));
            writer.Write(ToolVersion);
            writer.Write((ushort)43);               // format version
            writer.Write((ushort)0);                // checksum
            writer.Write(0L);                       // last modified
            writer.Write((byte)1);                  // platform
            writer.Write((ushort)cues.Length);      // simple cues
            writer.Write((ushort)0);                // complex cues
            writer.Write((ushort)0);
            writer.Write((ushort)cues.Length);      // all cues
            writer.Write((byte)1);                  // wave banks
            writer.Write((ushort)cues.Length);      // sounds
            writer.Write((ushort)NameTableLength(cues));
            writer.Write((ushort)0);
            writer.Write(simpleCuesOffset);
            writer.Write(0);                        // complex cues offset
            writer.Write(cueNamesOffset);
            writer.Write(0);
            writer.Write(0);                        // variation tables offset
            writer.Write(0);
            writer.Write(HeaderSize);               // wave bank name table offset
            writer.Write(0L);                       // cue name hash table and values offsets
            writer.Write(soundsOffset);
            WriteFixedName(writer, "SwarmSounds");

            WriteFixedName(writer, WaveBankName);
            for (int i = 0; i < cues.Length; i++)
            {
                writer.Write((byte)0);              // simple sound: one wave, no RPC, no DSP
                writer.Write(CategoryOf((SoundTrack)i));
                writer.Write(ZeroDecibels);
                writer.Write((short)0);             // pitch
                writer.Write((byte)0);              // priority
                writer.Write((ushort)0);            // filter
                writer.Write((ushort)0);            // wave index
                writer.Write((byte)0);              // wave bank index
            }
            for (int i = 0; i < cues.Length; i++)
            {
                writer.Write((byte)0);              // flags
                writer.Write(soundsOffset + i * SoundSize);
            }
            WriteNames(writer, cues);
            return stream.ToArray();
        }

        private static ushort CategoryOf(SoundTrack track)
        {
            if (Array.IndexOf(songs, track) >= 0)
            {
                return MusicCategory;
            }
            string name = track.ToString();
            foreach (string prefix in voicePrefixes)
            {
                if (name.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return VoicesCategory;
                }
            }
            return EffectCategory;
        }

        private static void WriteSegment(BinaryWriter writer, int offset, int length)
        {
            writer.Write(offset);
            writer.Write(length);
        }

        /// <summary>Writes a name in a zero-padded field of 64 bytes.</summary>
        private static void WriteFixedName(BinaryWriter writer, string name)
        {
            byte[] field = new byte[64];
            Encoding.ASCII.GetBytes(name, 0, name.Length, field, 0);
            writer.Write(field);
        }

        /// <summary>Writes the names one after another, each ended by a zero byte.</summary>
        private static void WriteNames(BinaryWriter writer, string[] names)
        {
            foreach (string name in names)
            {
                writer.Write(Encoding.ASCII.GetBytes(name));
                writer.Write((byte)0);
            }
        }

        private static int NameTableLength(string[] names)
        {
            int length = 0;
            foreach (string name in names)
            {
                length += name.Length + 1;
            }
            return length;
        }
    }
}
