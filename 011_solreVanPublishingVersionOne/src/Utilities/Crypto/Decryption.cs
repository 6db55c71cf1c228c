/*
 * Turns a stream with a one-byte flag header into plain bytes. Flag mask 2 marks a DES payload
 * whose IV and key follow in the header, and mask 8 marks deflate compression; either, both or
 * neither may be set. Decrypt runs the stages in that order and feeds the decrypted buffer into
 * the inflater. When neither stage produced output, it copies the rest of the input instead. Both
 * stages write into static MemoryStreams that are reused across calls, so the whole method runs
 * under one static lock. GetPublicKeyToken supplies the DES key from the executing assembly when
 * the header's key bytes are all zero.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.IO.Compression;

namespace solreVan.Publishing.VersionOne.Utilities.Crypto
{
    /// <summary>
    /// This class contains the method to decrypt our Certificates.
    /// </summary>
    internal class Decryption
    {
        #region Variables

        /// <summary>
        /// Reused output buffer for the DES stage. It is created on first use with a capacity equal
        /// to that first input's length, and on later calls it is only emptied with SetLength(0).
        /// </summary>
        private static MemoryStream encryptionStream = null;
        /// <summary>
        /// Reused output buffer for the inflate stage. It is created once with twice the first
        /// payload's length as capacity, and MemoryStream grows it as needed.
        /// </summary>
        private static MemoryStream decompressionStream = null;
        /// <summary>
        /// Guards both shared streams; every access to them happens inside Decrypt's lock.
        /// </summary>
        private static object mutex = new object();

        // While these hold their initial values, the reused buffers are sized from the
        // input data instead of from a fixed size.
        private readonly static int memoryStreamBufferSize = int.MaxValue;
        private readonly static int decompressionStreamBufferSize = int.MinValue;

        #endregion

        #region Methods

        #region GetPublicKeyToken

        // Locates the PublicKeyToken in the full name for an Assembly and converts its value to a Byte array...
        // ex: "Crypto, Version=7.1.14.0, Culture=neutral, PublicKeyToken=099af1c1a62107e7"
        // The value returned in this example would be [9, 154, 241, 193, 166, 33, 7, 231]
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            // Any exception is swallowed and gives null, the same result as a token written as
            // null. Examples are a full name too short for the 16 characters Substring takes, or
            // text that is not hex.
            try
            {
                // A sample assembly full name appears as such... "Crypto, Version=8.7.3.0, Culture=neutral, PublicKeyToken=01ff013540e94c16"
                string assemblyName = assembly.FullName;

                // Find the index of the PublicKeyToken
                int indexOfPublicKeyToken = assemblyName.IndexOf("PublicKeyToken=");

                // Handle the case where the indexOf "PublicKeyToken" is -1.
                if (indexOfPublicKeyToken < 0)
                    indexOfPublicKeyToken = assemblyName.IndexOf("publickeytoken=");

                // If the assembly does not have a publicKeyToken then it will not be located
                if (indexOfPublicKeyToken < 0)
                    return null;

                // indexOfPublicKeyToken is where the leter "P" in "PublicKeyToken" begins
                // We want the index of where the PublicKeyToken begins so we need to add 15
                // to account for the length of the text "PublicKeyToken=" in the assembly full name
                indexOfPublicKeyToken += 15;

                // If the PublicKeyToken is "null" then it will not contain a value...
                if (assemblyName[indexOfPublicKeyToken] == 'n' || assemblyName[indexOfPublicKeyToken] == 'N')
                    return null;

                // This gives the portion of the full name that signifies the PublicKeyToken... 
                // ex: "Crypto, Version=8.7.3.0, Culture=neutral, PublicKeyToken=01ff013540e94c16" 
                string packedKeyPart = assemblyName.Substring(indexOfPublicKeyToken, 16);

                // Convert a hex array to an integer
                long packedKeyLong = Int64.Parse(packedKeyPart, System.Globalization.NumberStyles.HexNumber);

                // Convert this integer into a byte array
                byte[] packedKeyBytes = BitConverter.GetBytes(packedKeyLong);

                // Reverse the order of the array
                Array.Reverse(packedKeyBytes);

                // HexNumber parsing keeps a token with its top bit set as a negative long, so all
                // 64 bits survive. BitConverter then gives the bytes in machine order, and on a
                // little-endian machine the reverse puts them in the order of the hex text, first
                // pair first.
                return packedKeyBytes;
            }//try
            catch
            { }

            // if we make it this far then something went wrong... 
            return null;
        }

        #endregion

        #region Decrypt

        /// <summary>
        /// The stream must be positioned at the flag byte, and it must be seekable because Length
        /// is used. On an empty stream, ReadByte returns -1, which casts to 255 and so sets both
        /// flags. The result is always a new array, never one of the shared buffers.
        /// </summary>
        internal static byte[] Decrypt(Stream inputStream)
        {
            // This lock prevents multiple threads from attempting to decrypt multiple certificates
            // at the same time.
            lock (mutex)
            {
                // Assign variables that will hold various data needed for decryption
                Stream data = inputStream;
                // Stays null unless a stage produced output. Its value decides between returning a
                // stage buffer and copying the raw remainder of the input.
                MemoryStream decStream = null;

                // Read the first byte from the stream
                byte packedByte = (byte)inputStream.ReadByte();

                // The header for this branch is 17 bytes in all: the flag, an 8-byte IV and an
                // 8-byte key. The ciphertext runs from there to the end of the stream.
                if ((packedByte & 2) != 0)
                {
                    // Byte 2 is 1 when the data is encrypted using DES so the data needs to be de-crypted
                    DESCryptoServiceProvider provider = new DESCryptoServiceProvider();

                    // Read the initialization vector from the next 8 bytes 
                    byte[] IV = new byte[8];
                    inputStream.Read(IV, 0, 8);
                    provider.IV = IV;

                    // Read the key from next 8 bytes and that's all there is to the header.
                    byte[] key = new byte[8];
                    inputStream.Read(key, 0, 8);
                    // Determine if all entries in the array are zero... 
                    bool allZeroes = true;
                    foreach (byte currentByte in key)
                    {
                        if (currentByte != 0)
                        {
                            allZeroes = false;
                            break;
                        }
                    }

                    // When every key byte read is zero, the executing assembly's public key token
                    // becomes the key instead.
                    if (allZeroes)
                        key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                    provider.Key = key;

                    // Allocate a memory stream for holding the data now, sized from the input
                    // if we don't already have one (since the stream will be reused)
                    if (encryptionStream == null)
                        if (memoryStreamBufferSize == int.MaxValue)
                            encryptionStream = new MemoryStream((int)inputStream.Length);
                        else
                            encryptionStream = new MemoryStream(memoryStreamBufferSize);
                        
                    
                    // Clears the data left from a previous call while keeping the allocated
                    // capacity.
                    encryptionStream.SetLength(0);

                    ICryptoTransform decryptor = provider.CreateDecryptor();
                    int ibSize = decryptor.InputBlockSize;
                    byte[] outBuffer = new byte[decryptor.OutputBlockSize];
                    byte[] inBuffer = new byte[decryptor.InputBlockSize];
                    // end tracks the stream position by hand, starting just after the header, so
                    // the loop can tell when only the last block is left.
                    int end = (int)inputStream.Position;
                    // The strict < keeps the last block, full or partial, out of the loop so
                    // TransformFinalBlock handles it and strips the padding. For example, with a
                    // 17-byte header and 24 bytes of ciphertext (length 41), blocks start at 17
                    // and 25, and then end = 33 leaves 8 bytes for the final call.
                    while (end + ibSize < inputStream.Length)
                    {
                        int numRead = inputStream.Read(inBuffer, 0, ibSize);
                        // numOut is written rather than ibSize because the transform may hold
                        // output back and report fewer bytes for a call.
                        int numOut = decryptor.TransformBlock(inBuffer, 0, ibSize, outBuffer, 0);
                        encryptionStream.Write(outBuffer, 0, numOut);

                        end += ibSize;
                    }

                    int remaining = inputStream.Read(inBuffer, 0, (int)(inputStream.Length - end));
                    byte[] outBufferFinal = decryptor.TransformFinalBlock(inBuffer, 0, (int)(inputStream.Length - end));
                    encryptionStream.Write(outBufferFinal, 0, outBufferFinal.Length);
                    
                    // Flush, Close, etc.
                    data = encryptionStream;
                    // Rewinds so the inflate stage reads the decrypted bytes from the start.
                    data.Position = 0;
                    decStream = encryptionStream;
                }//if ((packedByte & 2) != 0)

                // If bit 3 is set, then inflate the data
                if ((packedByte & 8) != 0)
                {
                    // If inflating throws, the exception is swallowed. decStream then keeps the
                    // DES output if there was one; otherwise the method falls through to copying
                    // whatever is left of the input.
                    try
                    {
                        // The doubled capacity is chosen only at the first allocation; later calls
                        // reuse the stream whatever its size.
                        if (decompressionStream == null)
                            if (decompressionStreamBufferSize == int.MinValue)
                                decompressionStream = new MemoryStream((int)data.Length * 2);
                            else
                                decompressionStream = new MemoryStream(decompressionStreamBufferSize);
                           
                        decompressionStream.SetLength(0);

                        // Reads from data: the decrypted buffer when the DES stage ran, otherwise
                        // the raw input, already past the flag byte.
                        DeflateStream compressedData = new DeflateStream(data, CompressionMode.Decompress);
                        int bufferDecompressionSize = 1000;
                        byte[] buffer = new byte[bufferDecompressionSize];
                        int numRead;

                        // Decompress the data
                        do
                        {
                            // Reads 1000-byte chunks until Read returns 0, which marks the end of
                            // the deflate data.
                            numRead = compressedData.Read(buffer, 0, bufferDecompressionSize);
                            if (numRead > 0)
                                decompressionStream.Write(buffer, 0, numRead);
                        } while (numRead > 0);

                        decStream = decompressionStream;
                    }
                    catch (Exception)
                    {
                        // Some serious data corruption problem
                    }
                }//if ((packedByte & 8) != 0)

                // If we have already created a MemoryStream, return it read into an array
                if (decStream != null)
                {
                    // ToArray copies only the written length, not the buffer's capacity, into a
                    // new array that the caller owns.
                    byte[] output = decStream.ToArray();
                    return output;
                }

                // If we make it this far, we have not yet created a MemoryStream and thus
                // must read our binary data directly from the input...
                byte[] buf = new byte[inputStream.Length - inputStream.Position];
                // Neither stage produced output, so the bytes after the flag byte are returned as
                // they are.
                int numBytes = inputStream.Read(buf, 0, buf.Length);
                return buf;
            }
        }//public byte[] Decrypt( Stream stream )

        #endregion

        #endregion
    }//class Decryption
}
