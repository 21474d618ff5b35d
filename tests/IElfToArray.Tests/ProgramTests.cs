/*
 * These xUnit tests build small 32-bit ELF images as byte arrays and check Program against them.
 * Main reads a file from a temporary path and writes to the console, and its output is captured.
 * ReadInt is checked in both byte orders, and ReadSections must fail on a section table that runs
 * past the end of the file. Every capture swaps the shared Console.Out and puts it back
 * afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace IElfToArray.Tests
{
    // All tests stay in this one class so that none runs beside another while Console.Out is swapped.
    public class ProgramTests
    {
        /// <summary>
        /// Writes the low length bytes of value, so 0x28 with length 2 becomes 28 00.
        /// </summary>
        static void Put(byte[] elfFile, int offset, uint value, int length)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, elfFile, offset, length); // little-endian host
        }

        /// <summary>
        /// Console.Out is restored even when action throws, so later tests and the runner still
        /// write to the real console.
        /// </summary>
        static string CaptureOutput(Action action)
        {
            var output = new StringWriter();
            var original = Console.Out;
            Console.SetOut(output);
            try { action(); } finally { Console.SetOut(original); }
            return output.ToString();
        }

        [Fact]
        public void Main_PrintsHeaderAndEverySection()
        {
            // 172 bytes: a 52-byte header, then three 40-byte section entries, because e_shoff 52
            // puts the table right after the header.
            var elfFile = new byte[52 + 3 * 40];
            // The ident bytes select 32-bit class, little-endian data and version 1, and the rest
            // stay zero.
            new byte[] { 0x7F, 0x45, 0x4C, 0x46, 1, 1, 1 }.CopyTo(elfFile, 0);
            Put(elfFile, 16, 2, 2);      // e_type
            Put(elfFile, 18, 0x28, 2);   // e_machine
            Put(elfFile, 20, 1, 4);      // e_version
            Put(elfFile, 24, 0x8000, 4); // e_entry
            Put(elfFile, 32, 52, 4);     // e_shoff
            Put(elfFile, 40, 52, 2);     // e_ehsize
            Put(elfFile, 46, 40, 2);     // e_shentsize
            Put(elfFile, 48, 3, 2);      // e_shnum
            Put(elfFile, 50, 2, 2);      // e_shstrndx
            // Section 0 stays zeroed, section 1 starts at 92 and section 2 at 132, so a value such
            // as Type 11 shows which word was read.
            for (int word = 0; word < 10; word++)
            {
                Put(elfFile, 92 + word * 4, (uint)(0x10 + word), 4);  // section 1
                Put(elfFile, 132 + word * 4, (uint)(0x20 + word), 4); // section 2
            }
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, elfFile);

            string output;
            try { output = CaptureOutput(() => Program.Main(new[] { path })); }
            finally { File.Delete(path); }

            // Header fields print in unpadded hex, so the entry 0x8000 shows as 8000 and 52 shows
            // as 34.
            Assert.Equal(new[]
            {
                "MAGIC: 7F 45 4C 46 01 01 01 00 00 00 00 00 00 00 00 00 02 28 01 8000 00 34 00 34 00 00 28 03 02",
                "NR [0]  Name 00  Type 00  Flags 00  Addr 00  Offset 00  Size 00  Link 00  Info 00  Addressalignment 00  EntSize 00",
                "NR [1]  Name 10  Type 11  Flags 12  Addr 13  Offset 14  Size 15  Link 16  Info 17  Addressalignment 18  EntSize 19",
                "NR [2]  Name 20  Type 21  Flags 22  Addr 23  Offset 24  Size 25  Link 26  Info 27  Addressalignment 28  EntSize 29",
            }, output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void ReadInt_FollowsTheByteOrderOfByte5()
        {
            var elfFile = new byte[] { 0, 0, 0, 0, 0, 2, 0x12, 0x34, 0xFF, 0xFF, 0xFF, 0xFE };
            Assert.Equal(0x1234, Program.ReadInt(elfFile, 6, 2));
            // The cast is needed because the 4-byte value comes back as a signed int, where
            // 0xFFFFFFFE is -2.
            Assert.Equal(0xFFFFFFFEu, (uint)Program.ReadInt(elfFile, 8, 4));

            elfFile[5] = 1;
            Assert.Equal(0x3412, Program.ReadInt(elfFile, 6, 2));
            Assert.Equal(0xFEFFFFFFu, (uint)Program.ReadInt(elfFile, 8, 4));

            elfFile[5] = 0; // any value but 2 reads little-endian
            Assert.Equal(0x3412, Program.ReadInt(elfFile, 6, 2));
        }

        [Fact]
        public void ReadSections_TablePastFileEnd_ThrowsBeforeAnyLine()
        {
            // Two 40-byte entries at offset 52 need 132 bytes, but only 20 bytes of the second
            // entry exist.
            var elfFile = new byte[52 + 40 + 20];
            var SectionsTable = new[] { new Elf32_Shdr_type(), new Elf32_Shdr_type() };

            string output = CaptureOutput(() => Assert.Throws<IndexOutOfRangeException>(
                () => Program.ReadSections(elfFile, 52, 40, ref SectionsTable)));

            Assert.Equal("", output);
        }
    }
}
