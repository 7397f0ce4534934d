/*
 * Reads a file from start to end in 64 KB chunks, adding up the bytes read until the total equals
 * the file size. The connection method returns true for any input. The stream is closed in the
 * finally block whether the loop completes or throws.
 */
using System;
using System.IO;

namespace ZALVARIA
{
    class OTServices
    {
        internal bool InitializeConnection(Guid apiKey, string filename)
        {
            return true;
        }

        internal void UploadZipFile(Guid SessionId, string FilePath)
        {
            int numBytes = 0;

            int defaultChunkSize = 64 * 1024; // 64k
            int actualChunkSize = defaultChunkSize;
            byte[] buffer = new byte[actualChunkSize];

            FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);

            try
            {
                long fileSize = new FileInfo(FilePath).Length;
                stream.Position = numBytes;
                int bytesRead = 0;

                while (numBytes != fileSize)
                {
                    bytesRead = stream.Read(buffer, 0, actualChunkSize);
                    
                    // Shrink buffer for last read
                    if (bytesRead != buffer.Length)
                    {
                        // A short read shrinks the buffer to exactly the bytes read, and later
                        // reads ask for at most that many. For example, a 75 536-byte file gives
                        // one 65 536-byte read, then a 10 000-byte one.
                        actualChunkSize = bytesRead;
                        byte[] temp = new byte[bytesRead];
                        Array.Copy(buffer, temp, bytesRead);
                        buffer = temp;
                    }

                    numBytes += bytesRead;
                }

                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally {
                stream.Close();
            }
        }
    }
}
