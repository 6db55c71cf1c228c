/*
 * Turns a packed resource stream into a byte array. Decode first reads one flag byte. When bit
 * value 2 is set, the rest is DES-decrypted using an IV and key read from the stream. When bit
 * value 8 is set, the current data, decrypted or raw, is inflated with Deflate. Intermediate
 * results live in two static MemoryStreams reused across calls under one lock, and the public key
 * token supplies the key when the stored key bytes are all zero.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.IO.Compression;

namespace solreVan.Publishing.Hpqc
{
    internal class ResourceDecoder
    {
        // Buffers reused between calls
        static MemoryStream _smem = null;
        static MemoryStream _smem2 = null;
        static int _minMemSize = int.MaxValue;      // Initial capacity of the decryption buffer, int.MaxValue to size it from the input
        static int _minMemSize2 = int.MinValue;     // Initial capacity of the decompression buffer, int.MinValue to size it from the input
        static object _slok = new object();         // Used for making thread safe access to memory stream

        /// <summary>
        /// Gets the public key token of the assembly, or null if the
        /// assembly has no strong name.
        /// </summary>
        static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                // Reads the token from the assembly display name, trying two spellings of the key
                // in turn. Any parsing exception falls through to the catch and yields null.
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }
                if (index < 0)
                {
                    return null;
                }
                // Skips the 15 characters of "PublicKeyToken=" so index points at the token's
                // first character.
                index += 15;
                // A token written as null means the assembly has no strong name.
                if (fullName[index] == 'n' || fullName[index] == 'N')
                {
                    return null;
                }
                // The token is 16 hex digits, or 8 bytes. Parsing it as a long and reversing the
                // BitConverter output restores the digits' byte order on a little-endian machine,
                // so "0123456789abcdef" gives 01 23 45 67 89 ab cd ef.
                string s = fullName.Substring(index, 16);
                long value = long.Parse(s, System.Globalization.NumberStyles.HexNumber);
                byte[] bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                return bytes;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Expects input positioned at the flag byte and reads to input.Length, so the stream must
        /// be seekable. The result is always a fresh array.
        /// </summary>
        internal static byte[] Decode(Stream input)
        {
            // The lock guards the shared static buffers, which each call clears and refills;
            // concurrent calls would otherwise mix their output.
            lock (_slok)
            {
                Stream stream = input;
                MemoryStream memoryStream = null;

                byte b = (byte)input.ReadByte();
                // Flags combine, so 0x0A decrypts and then inflates, 0x08 only inflates, and 0x00
                // returns the remaining bytes unchanged.
                if ((b & 2) != 0)
                {
                    DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider();

                    // Read IV
                    byte[] array = new byte[8];
                    // After the flag come 8 IV bytes, then 8 key bytes, then the ciphertext
                    // running to the end of the stream.
                    input.Read(array, 0, 8);
                    dESCryptoServiceProvider.IV = array;

                    // Read key
                    byte[] array2 = new byte[8];
                    input.Read(array2, 0, 8);
                    bool flag = true;
                    for (int i = 0; i < array2.Length; i++)
                    {
                        if (array2[i] != 0)
                        {
                            flag = false;
                            break;
                        }
                    }
                    // An all-zero stored key means the key is taken from the executing assembly's
                    // public key token instead.
                    if (flag)
                    {
                        array2 = ResourceDecoder.GetPublicKeyToken(Assembly.GetExecutingAssembly());
                    }
                    dESCryptoServiceProvider.Key = array2;

                    // De-encrypt
                    if (ResourceDecoder._smem == null)
                    {
                        // The buffer is created once. With the int.MaxValue sentinel its starting
                        // capacity is the whole input length.
                        if (ResourceDecoder._minMemSize == 2147483647)
                        {
                            ResourceDecoder._smem = new MemoryStream((int)input.Length);
                        }
                        else
                        {
                            ResourceDecoder._smem = new MemoryStream(ResourceDecoder._minMemSize);
                        }
                    }
                    // Clears the output of the previous call while keeping the allocated capacity.
                    ResourceDecoder._smem.SetLength(0L);
                    ICryptoTransform cryptoTransform = dESCryptoServiceProvider.CreateDecryptor();
                    int inputBlockSize = cryptoTransform.InputBlockSize;
                    int outputBlockSize = cryptoTransform.OutputBlockSize;
                    byte[] array3 = new byte[cryptoTransform.OutputBlockSize];
                    byte[] array4 = new byte[cryptoTransform.InputBlockSize];

                    int i2 = (int)input.Position;
                    // Whole blocks are transformed only while more than one block remains, leaving
                    // the last 1 to inputBlockSize bytes for TransformFinalBlock, which handles
                    // the padding. For ciphertext from position 17 to length 41, the loop runs at
                    // 17 and 25, and the final block is 41 - 33 = 8 bytes.
                    while (i2 + inputBlockSize < input.Length)
                    {
                        input.Read(array4, 0, inputBlockSize);
                        int num = cryptoTransform.TransformBlock(array4, 0, inputBlockSize, array3, 0);
                        ResourceDecoder._smem.Write(array3, 0, num);
                        i2 += inputBlockSize;
                    }
                    input.Read(array4, 0, (int)(input.Length - (long)i2));
                    byte[] array5 = cryptoTransform.TransformFinalBlock(array4, 0, (int)(input.Length - (long)i2));
                    ResourceDecoder._smem.Write(array5, 0, array5.Length);

                    // Rewinds so inflation, or the final copy, reads the plaintext from its start.
                    stream = ResourceDecoder._smem;
                    stream.Position = 0L;
                    memoryStream = ResourceDecoder._smem;
                }
                if ((b & 8) != 0)
                {
                    try {
                        if (ResourceDecoder._smem2 == null)
                        {
                            if (ResourceDecoder._minMemSize2 == -2147483648)
                            {
                                // With the int.MinValue sentinel, capacity starts at twice the
                                // source length; the stream grows if the inflated data is larger.
                                ResourceDecoder._smem2 = new MemoryStream((int)stream.Length * 2);
                            }
                            else
                            {
                                ResourceDecoder._smem2 = new MemoryStream(ResourceDecoder._minMemSize2);
                            }
                        }
                        ResourceDecoder._smem2.SetLength(0L);
                        // Inflates from the decrypted buffer when bit 2 was set, otherwise
                        // straight from input after the flag byte, 1000 bytes at a time until Read
                        // returns 0.
                        DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
                        int num2 = 1000;
                        byte[] array6 = new byte[num2];

                        int count;
                        do
                        {
                            count = deflateStream.Read(array6, 0, num2);
                            if (count > 0)
                            {
                                ResourceDecoder._smem2.Write(array6, 0, count);
                            }
                        } while (count > 0);

                        // Reached only when inflation completes. If it throws, the exception is
                        // swallowed and memoryStream keeps its earlier value.
                        memoryStream = ResourceDecoder._smem2;
                    }
                    catch (Exception) { }
                }

                // ToArray copies the whole buffer regardless of position, so callers never hold
                // the shared static stream.
                if (memoryStream != null)
                {
                    return memoryStream.ToArray();
                }
                // Reached when no stage produced a buffer; the result is the bytes left in input
                // after those already read.
                byte[] array7 = new byte[input.Length - input.Position];
                input.Read(array7, 0, array7.Length);
                return array7;
            }
        }
    }
}
