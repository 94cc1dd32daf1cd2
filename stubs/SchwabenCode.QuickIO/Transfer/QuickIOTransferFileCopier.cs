// Stand-in for SchwabenCode.QuickIO.Transfer (QuickIO.NET 2.x, not served here): the chunked, retried file copy behind the copy services.
using System;
using System.IO;
using System.Threading;
using SchwabenCode.QuickIO.Transfer.Events;

namespace SchwabenCode.QuickIO.Transfer
{
    internal static class QuickIOTransferFileCopier
    {
        private const int ChunkSize = 1024 * 1024;
        private const int RetryPauseMilliseconds = 100;

        /// <summary>
        /// Copies one file to <paramref name="targetPath"/> (a file path) in chunks. Raises
        /// FileCopyStarted, FileCopyProgress after each chunk, then FileCopyFinished (observer,
        /// then <paramref name="finished"/>); a copy still failing after retryCount retries raises
        /// FileCopyError instead. Exceptions thrown by event handlers are not copy errors: they
        /// leave this method.
        /// </summary>
        public static void Copy(IQuickIOTransferObserver observer, Action<QuickIOTransferFileCopyFinishedEventArgs> finished,
            string sourcePath, string targetPath, int retryCount, bool overwrite)
        {
            ulong total = 0;
            Exception error = null;
            try
            {
                total = (ulong)new FileInfo(sourcePath).Length;
            }
            catch (Exception ex)
            {
                error = ex;
            }

            observer.OnFileCopyStarted(new QuickIOTransferFileCopyStartedEventArgs(sourcePath, targetPath));

            if (error == null)
            {
                if (!overwrite && File.Exists(targetPath))
                {
                    error = new IOException("The target file already exists: " + targetPath);
                }
                else
                {
                    for (int attempt = 0; ; attempt++)
                    {
                        error = TryCopy(observer, sourcePath, targetPath, total, overwrite);
                        if (error == null || attempt >= retryCount)
                        {
                            break;
                        }
                        Thread.Sleep(RetryPauseMilliseconds);
                    }
                }
            }

            if (error != null)
            {
                observer.OnFileCopyError(new QuickIOTransferFileCopyErrorEventArgs(sourcePath, targetPath));
                return;
            }

            var args = new QuickIOTransferFileCopyFinishedEventArgs(sourcePath, targetPath);
            observer.OnFileCopyFinished(args);
            finished?.Invoke(args);
        }

        /// <summary>One attempt; returns the I/O error, or null when the file was copied.</summary>
        private static Exception TryCopy(IQuickIOTransferObserver observer, string sourcePath, string targetPath, ulong total, bool overwrite)
        {
            FileStream input = null;
            FileStream output = null;
            try
            {
                try
                {
                    input = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    output = new FileStream(targetPath, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None);
                }
                catch (Exception ex)
                {
                    return ex;
                }

                var buffer = new byte[ChunkSize];
                ulong done = 0;
                while (true)
                {
                    int read;
                    try
                    {
                        read = input.Read(buffer, 0, buffer.Length);
                        if (read > 0)
                        {
                            output.Write(buffer, 0, read);
                        }
                    }
                    catch (Exception ex)
                    {
                        Discard(ref output, targetPath);
                        return ex;
                    }
                    if (read == 0)
                    {
                        break;
                    }
                    done += (ulong)read;
                    observer.OnFileCopyProgress(new QuickIOTransferFileCopyProgressEventArgs(sourcePath, targetPath, done, total));
                }

                try
                {
                    output.Dispose();
                    output = null;
                }
                catch (Exception ex)
                {
                    Discard(ref output, targetPath);
                    return ex;
                }

                if (done == 0)
                {
                    // An empty file still reports its (complete) progress once.
                    observer.OnFileCopyProgress(new QuickIOTransferFileCopyProgressEventArgs(sourcePath, targetPath, 0, total));
                }
                return null;
            }
            finally
            {
                input?.Dispose();
                output?.Dispose();
            }
        }

        /// <summary>Closes and removes a partly written target.</summary>
        private static void Discard(ref FileStream output, string targetPath)
        {
            try
            {
                output?.Dispose();
                File.Delete(targetPath);
            }
            catch (Exception)
            {
                // Nothing more can be done; the next attempt recreates the file.
            }
            output = null;
        }
    }
}
