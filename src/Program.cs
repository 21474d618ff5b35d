/*
 * Reads a 32-bit ELF file into memory, decodes its file header and section header table, and
 * prints both to the console. Main loads the bytes, and ReadElfIdentification fills an
 * Elf32_Ehdr_type from fixed offsets. The header's e_shnum, e_shoff and e_shentsize then size and
 * locate the Elf32_Shdr_type array that ReadSections fills and prints. Every field goes through
 * ReadInt, which takes byte order from the sixth identification byte, so that byte must be present
 * before any field can be decoded.
 */
using System;

namespace IElfToArray
{
    public class Elf32_Ehdr_type
    {
        public byte[] e_ident;
        public UInt16 e_type;
        public UInt16 e_machine;
        public uint e_version;
        public uint e_entry;
        public uint e_phoff;
        public uint e_shoff;
        public uint e_flags;
        public UInt16 e_ehsize;
        public UInt16 e_phentsize;
        public UInt16 e_phnum;
        public UInt16 e_shentsize;
        public UInt16 e_shnum;
        public UInt16 e_shstrndx;

        /// <summary>
        /// The e_ident array must exist before ReadElfIdentification runs, because that method
        /// writes its 16 bytes by index instead of replacing the array.
        /// </summary>
        public Elf32_Ehdr_type() //Constructor
        {
            this.e_ident = new byte[16];
        }

        /// <summary>
        /// Prints the identification bytes as space-separated hex pairs, then every other field
        /// unlabeled in declaration order. X2 pads to at least two hex digits, so 3 prints as 03
        /// and 0x8048000 prints as 8048000.
        /// </summary>
        public override string ToString()
        {
            var returnString="";
            returnString += "MAGIC: " + System.BitConverter.ToString(e_ident).Replace("-", " ") + " ";
            returnString += e_type.ToString("X2") + " ";
            returnString += e_machine.ToString("X2") + " ";
            returnString += e_version.ToString("X2") + " ";
            returnString += e_entry.ToString("X2") + " ";
            returnString += e_phoff.ToString("X2") + " ";
            returnString += e_shoff.ToString("X2") + " ";
            returnString += e_flags.ToString("X2") + " ";        
            returnString += e_ehsize.ToString("X2") + " ";    
            returnString += e_phentsize.ToString("X2") + " ";
            returnString += e_phnum.ToString("X2") + " ";
            returnString += e_shentsize.ToString("X2") + " ";
            returnString += e_shnum.ToString("X2") + " ";
            returnString += e_shstrndx.ToString("X2") + "\n\n";
            return returnString;
        }

    }
    /// <summary>
    /// One 40-byte entry of the section header table. SectionIndex is not read from the file;
    /// ReadSections sets it from the entry's position in the array.
    /// </summary>
    public class Elf32_Shdr_type
    {
        public int SectionIndex;
        public UInt32 sh_name;
        public UInt32 sh_type;
        public UInt32 sh_flags;
        public UInt32 sh_addr;
        public UInt32 sh_offset;
        public UInt32 sh_size;
        public UInt32 sh_link;
        public UInt32 sh_info;
        public UInt32 sh_addralign;
        public UInt32 sh_entsize;

        public override String ToString() 
        {
            string returnString = "NR ["+ SectionIndex.ToString() + "]  ";
            returnString += "Name " + sh_name.ToString("X2") + "  ";
            returnString += "Type " + sh_type.ToString("X2") + "  ";
            returnString += "Flags " + sh_flags.ToString("X2") + "  ";
            returnString += "Addr " + sh_addr.ToString("X2") + "  ";
            returnString += "Offset " + sh_offset.ToString("X2") + "  ";
            returnString += "Size " + sh_size.ToString("X2") + "  ";
            returnString += "Link " + sh_link.ToString("X2") + "  ";
            returnString += "Info " + sh_info.ToString("X2") + "  ";
            returnString += "Addressalignment " + sh_addralign.ToString("X2") + "  ";
            returnString += "EntSize " + sh_entsize.ToString("X2");

            return returnString;
        }

    }
    class Program
    {
        const UInt32 SHT_PROGBITS = 0x01;
        const UInt32 SHF_ALLOC = 0x02;
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: IElfToArray FILE");
                return;
            }
            byte[] elfFile = System.IO.File.ReadAllBytes(args[0]);
            var Elf32_Ehdr = new Elf32_Ehdr_type();
            ReadElfIdentification(ref Elf32_Ehdr, elfFile);
            // The array is sized from e_shnum, and each slot is given an object here because
            // ReadSections fills existing entries rather than creating them. With e_shnum 0 the
            // array is empty, and nothing after the header is printed.
            var SectionsTable = new Elf32_Shdr_type[Elf32_Ehdr.e_shnum];
            for (int i = 0; i < SectionsTable.Length; i++)
            {
                SectionsTable[i] = new Elf32_Shdr_type();
            }
            ReadSections(elfFile, Elf32_Ehdr.e_shoff, Elf32_Ehdr.e_shentsize, ref SectionsTable);
        }
        public static void ReadSections(byte[] elfFile, uint e_shoff, ushort e_shentsize, ref Elf32_Shdr_type[] SectionsTable)
        {
            int i = 0;
            foreach (Elf32_Shdr_type item in SectionsTable)
            {
                 // Entries lie back to back starting at e_shoff, spaced e_shentsize apart. For
                 // example, e_shoff 0x1000, e_shentsize 40 and i 2 give 0x1000 + 80 = 0x1050. The
                 // field offsets below step by 4 from 0 to 36, matching a 40-byte entry.
                 var shdrOff = (int) (e_shoff + e_shentsize*i);
                item.SectionIndex = i;
                item.sh_name = (uint) ReadInt(elfFile, shdrOff + 0, 4);
                item.sh_type = (uint) ReadInt(elfFile, shdrOff + 4, 4);
                item.sh_flags = (uint)ReadInt(elfFile, shdrOff + 8, 4);
                item.sh_addr = (uint)ReadInt(elfFile, shdrOff + 12, 4);
                item.sh_offset = (uint)ReadInt(elfFile, shdrOff + 16, 4);
                item.sh_size = (uint)ReadInt(elfFile, shdrOff + 20, 4);
                item.sh_link = (uint)ReadInt(elfFile, shdrOff + 24, 4);
                item.sh_info = (uint)ReadInt(elfFile, shdrOff + 28, 4);
                item.sh_addralign = (uint)ReadInt(elfFile, shdrOff + 32, 4);
                item.sh_entsize = (uint)ReadInt(elfFile, shdrOff + 36, 4);
                i = i + 1;
            }
            // Printing starts only after the first loop has filled every entry.
            foreach (Elf32_Shdr_type item in SectionsTable)
            {
                Console.WriteLine(item.ToString());
                
            }
        }
        public static void ReadElfIdentification(ref Elf32_Ehdr_type Elf32_Ehdr, byte[] elfFile) // Funktion som kollar en specifik elffil och syncar den med Elf32_Ehdr datatypen.
        {
            for (int i = 0; i < 16; i++)
            {
                // A length of 1 reads a single byte, so the byte order chosen in ReadInt makes no
                // difference here.
                Elf32_Ehdr.e_ident[i] = (byte) ReadInt(elfFile, i, 1);
            }
            Elf32_Ehdr.e_type = (UInt16) ReadInt(elfFile, 16, 2); // 16 Ã¤r offset e_type, 2 bytes lÃ¥ng
            Elf32_Ehdr.e_machine  = (UInt16) ReadInt(elfFile, 18, 2); // 18 Ã¤r offset e_machine, 2 bytes lÃ¥ng
            Elf32_Ehdr.e_version = (uint) ReadInt(elfFile, 20, 4); // 20 Ã¤r offset e_version, 4 bytes lÃ¥nga.
            Elf32_Ehdr.e_entry  = (uint) ReadInt(elfFile, 24, 4); // 24 Ã¤r offset e_entry, 4 bytes lÃ¥ng
            Elf32_Ehdr.e_phoff  = (uint) ReadInt(elfFile, 28, 4); // 28 Ã¤r offset e_phoff, 4 bytes lÃ¥ng
            Elf32_Ehdr.e_shoff = (uint) ReadInt(elfFile, 32, 4); // 32 Ã¤r offset e_shoff, 4 bytes lÃ¥ng
            Elf32_Ehdr.e_flags =(uint)  ReadInt(elfFile, 36, 4); // 36 Ã¤r offset e_flags, 4 bytes lÃ¥ng
            Elf32_Ehdr.e_ehsize = (UInt16) ReadInt(elfFile, 40, 2); // 40 Ã¤r offset e_ehsize, 2 bytes lÃ¥ng
            Elf32_Ehdr.e_phentsize = (UInt16) ReadInt(elfFile, 42, 2); // 42 Ã¤r offset e_phentsize, 2 bytes lÃ¥ng
            Elf32_Ehdr.e_phnum = (UInt16) ReadInt(elfFile, 44, 2); // 44 Ã¤r offset e_phnum, 2 bytes lÃ¥ng
            Elf32_Ehdr.e_shentsize = (UInt16) ReadInt(elfFile, 46, 2); // 46 Ã¤r offset e_shentsize, 2 bytes lÃ¥ng
            Elf32_Ehdr.e_shnum = (UInt16) ReadInt(elfFile, 48, 2); // 48 Ã¤r offset e_shnum, 2 bytes lÃ¥ng
            Elf32_Ehdr.e_shstrndx = (UInt16) ReadInt(elfFile, 50, 2); // 50 Ã¤r offset e_shstrndx, 2 bytes lÃ¥ng

            Console.WriteLine(Elf32_Ehdr.ToString());
        }
        /// <summary>
        /// Builds the result from length bytes starting at offset, shifting the running value left
        /// 8 bits before adding each next byte.
        /// </summary>
        public static int ReadInt(byte[] elfFile, int offset, int length) // MÃ¥nga olika lÃ¤ngder pÃ¥ vÃ¤rden som ska lÃ¤sas 
        {
            int value= 0;
            // In the ELF standard, a value of 2 in the sixth identification byte marks big-endian
            // data. The bytes are then taken first to last, so 12 34 becomes 0x12 and then 0x1234.
            if(elfFile[5] == 2)
            {
                for(int i = 0; i < length; i++)
                {
                    value = (value <<8) + elfFile[i + offset];
                }
            } else
            {
                // Any other value is read as little-endian by walking from the last byte back to
                // the first, so the bytes 34 12 also give 0x12 and then 0x1234.
                for(int i = length-1; i >= 0; i--)
                {
                    value = (value <<8) + elfFile[i + offset];
                }
            }
            // For 4-byte fields with the top bit set, the int comes out negative. The callers'
            // uint cast keeps the same bit pattern, so the bytes FF FF FF FF give -1 here and
            // 0xFFFFFFFF after the cast.
            return value;
        }
    }
}
