/*
 * Computes the standard CRC-32 of a file: the constructor builds a 256-entry table from the
 * reflected polynomial 0xEDB88320, and GetCRC32 streams the file through it.
 */
using System.IO;

namespace GarneZo {
    public class Crc32File {

        private long[] pTable = new long[256];
        private long Poly = 0xedb88320;

        public Crc32File() {
            long dwCrc;
            for (int i = 0; i < 256; i++) {
                dwCrc = i;
                for (int j = 0; j < 8; j++) {
                    if ((dwCrc & 1) == 1) {
                        dwCrc = (dwCrc >> 1) ^ Poly;
                    } else {
                        dwCrc = dwCrc >> 1;
                    }
                }
                pTable[i] = dwCrc;
            }
        }

        public uint GetCRC32(string filePath) {
            int nBlockSize = 4096;
            byte[] pBuf;
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            long fileSize = fs.Length;
            long dwCrc32 = 0xFFFFFFFF;
            while (fileSize > 0) {
                if (fileSize < nBlockSize) {
                    // The last block shrinks to what remains, so a 10000-byte file is read as
                    // 4096, 4096 and 1808 bytes.
                    nBlockSize = (int) fileSize;
                }
                pBuf = new byte[nBlockSize];
                fs.Read(pBuf, 0, nBlockSize);
                for (int i = 0; i < nBlockSize; i++) {
                    // Shifts the running CRC right by 8 bits, then XORs in the table entry chosen
                    // by its low byte XOR the next data byte.
                    dwCrc32 = (((dwCrc32) & 0xFFFFFF00) / 256) & 0xFFFFFF ^ pTable[(pBuf[i] ^ ((dwCrc32) & 0x000000FF))];
                }
                fileSize -= nBlockSize;
            }
            fs.Close();
            // Final inversion; an empty file never enters the loop and so returns 0.
            dwCrc32 = ~dwCrc32;
            return (uint) dwCrc32;
        }
    }
}
