/*
 * Decode reads a flag byte from the start of a stream and then, depending on its bits,
 * DES-decrypts and/or deflate-decompresses the rest of the stream. The IV and key come from the
 * stream itself. If all eight key bytes are zero, the key is replaced by the public key token of
 * the executing assembly, which GetPublicKeyToken extracts from the assembly's full name. Two
 * static MemoryStream buffers are reused across calls, and one lock serializes every call so they
 * are never shared at once.
 */
namespace A
{
  using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Linq;
  using System.Reflection;
  using System.IO;
  using System.IO.Compression;

  using System.Security.Cryptography;

  /// <summary>
  /// Decoder for encrypted and compressed data streams.
  /// </summary>
  internal class GO
  {
    private static MemoryStream decryptStream = null;
    private static MemoryStream decompressStream = null;
    private static object decryptLock = new object();
    private static int minDecryptSize = int.MaxValue;
    private static int minDecompressSize = int.MinValue;

    private static string GetAssemblyName(Assembly asm)
    {
      string asmName = asm.FullName;
      int index = asmName.IndexOf(',');
      if (index >= 0)
      {
        asmName = asmName.Substring(0, index);
      }

      return asmName;
    }

    /// <summary>
    /// Returns null when the name has no token, when the token is "null", or when parsing throws.
    /// </summary>
    private static byte[] GetPublicKeyToken(Assembly asm)
    {
      try
      {
        string fullName = asm.FullName;

        int start = fullName.IndexOf("PublicKeyToken=");
        if (start < 0)
        {
          start = fullName.IndexOf("publickeytoken=");
        }

        if (start < 0)
        {
          return null;
        }

        // Skips the 15 characters of "PublicKeyToken=" to land on the first hex digit.
        start += 15;

        if (fullName[start] == 'n' || fullName[start] == 'N')
        {
          return null;
        }

        string token = fullName.Substring(start, 16);
        // Parsing the 16 hex digits gives a long, and reversing its little-endian bytes restores
        // text order. For example, "0011223344556677" gives bytes 00, 11, …, 77 on a little-endian
        // machine.
        long value = Int64.Parse(token, System.Globalization.NumberStyles.HexNumber);
        byte[] array = BitConverter.GetBytes(value);
        Array.Reverse(array);

        return array;
      }
      catch
      {
      }

      return null;
    }

    /// <summary>
    /// Decodes given stream.
    /// </summary>
    /// <param name="encrypted">Encoded stream.</param>
    /// <returns>Decoded data.</returns>
    internal static byte[] Decode(Stream encrypted)
    {
      // Layout: one flag byte; then, if bit 2 is set, an 8-byte IV, an 8-byte key and the
      // ciphertext; then, if bit 8 is set, deflate data.
      lock (decryptLock)
      {
        Stream inputStream = encrypted;
        MemoryStream outStream = null;
        byte description = (byte)encrypted.ReadByte();

        if ((description & 2) != 0)
        {
          DESCryptoServiceProvider key = new DESCryptoServiceProvider();
          byte[] iv = new byte[8];
          encrypted.Read(iv, 0, 8);
          key.IV = iv;
          byte[] tokenBytes = new byte[8];
          encrypted.Read(tokenBytes, 0, 8);
          bool isZero = true;

          foreach (byte b in tokenBytes)
          {
            if (b != 0)
            {
              isZero = false;
              break;
            }
          }

          // If the token is missing, tokenBytes becomes null and the key assignment below fails.
          if (isZero)
          {
            tokenBytes = GetPublicKeyToken(Assembly.GetExecutingAssembly());
          }

          key.Key = tokenBytes;

          // The first call sizes the buffer to the whole input length, and later calls reuse it.
          if (decryptStream == null)
          {
            if (minDecryptSize == int.MaxValue)
            {
              decryptStream = new MemoryStream((int)encrypted.Length);
            }
            else
            {
              decryptStream = new MemoryStream(minDecryptSize);
            }
          }

          // Clears data left over from the previous call before writing.
          decryptStream.Position = 0;
          decryptStream.SetLength(0);

          ICryptoTransform p = key.CreateDecryptor();
          int qInputBlockSize = p.InputBlockSize;
          int outputBlockSize = p.OutputBlockSize;
          byte[] outputBuff = new byte[p.OutputBlockSize];
          byte[] inputBuff = new byte[p.InputBlockSize];
          int pos = (int)encrypted.Position;

          // The strict comparison keeps the last block out of the loop so TransformFinalBlock
          // handles it and strips padding. For example, with 24 bytes left in 8-byte blocks, the
          // loop runs twice and the final 8 bytes go to the final transform.
          while (pos + qInputBlockSize < encrypted.Length)
          {
            encrypted.Read(inputBuff, 0, qInputBlockSize);
            int count = p.TransformBlock(inputBuff, 0, qInputBlockSize, outputBuff, 0);
            decryptStream.Write(outputBuff, 0, count);
            pos += qInputBlockSize;
          }

          encrypted.Read(inputBuff, 0, (int)(encrypted.Length - pos));
          byte[] finalData = p.TransformFinalBlock(inputBuff, 0, (int)(encrypted.Length - pos));
          decryptStream.Write(finalData, 0, finalData.Length);

          inputStream = decryptStream;
          inputStream.Position = 0;
          outStream = decryptStream;
        }

        // Decompresses the decrypted buffer when bit 2 was set, otherwise the raw stream after the
        // flag byte.
        if ((description & 8) != 0)
        {
          try
          {
            if (decompressStream == null)
            {
              if (minDecompressSize == int.MinValue)
              {
                decompressStream = new MemoryStream((int)inputStream.Length * 2);
              }
              else
              {
                decompressStream = new MemoryStream(minDecompressSize);
              }
            }

            decompressStream.Position = 0;
            decompressStream.SetLength(0);

            DeflateStream deflate = new DeflateStream(inputStream, CompressionMode.Decompress);
            int inputBuffer = 1000;
            byte[] buffer = new byte[inputBuffer];
            int readed;

            // The loop continues only while each read fills the whole 1000-byte buffer.
            do
            {
              readed = deflate.Read(buffer, 0, inputBuffer);

              if (readed > 0)
              {
                decompressStream.Write(buffer, 0, readed);
              }
            }
            while (readed >= inputBuffer);

            outStream = decompressStream;
          }
          catch (Exception)
          {
          }
        }

        // ToArray copies the data, so callers never hold the shared static buffer.
        if (outStream != null)
        {
          return outStream.ToArray();
        }
        else
        {
          // When neither step produced output, the remaining raw bytes after the flag byte are
          // returned.
          byte[] result = new byte[encrypted.Length - encrypted.Position];
          encrypted.Read(result, 0, result.Length);
          return result;
        }
      }
    }
  }
}
