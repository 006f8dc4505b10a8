/*
 * Writes timestamped, level-tagged lines to ZsInstaller.log under the user's local application
 * data folder, through one shared instance. The constructor creates the log directory and starts a
 * new empty file when the existing one exceeds 1 MiB or was created on a different day of the
 * month. It then opens a StreamWriter in append mode. Each level method checks its flag in level,
 * adds a tag and the calling method's name, and passes the text to Flush. Flush repeats the size
 * and day check under a lock before writing and flushing the line.
 */
using System;
using System.IO;

namespace ZsSetup
{
    public class Logger
    {
        /// <summary>
        /// Values are distinct bits so that levels combine with | and are tested with &amp;, where
        /// None is the result when a flag is absent.
        /// </summary>
        private enum LogLevel : byte
        {
            None = 0,
            Error = 1,
            Warn = 2,
            Info = 4,
            Debug = 8,
        }

        private LogLevel level { get; set; }
        /// <summary>
        /// Stays open for the logger's lifetime; when opening fails it is null and every write is
        /// dropped.
        /// </summary>
        private StreamWriter fd;

        /// <summary>
        /// Created once, when the class is first used, so the constructor's file setup runs a
        /// single time per process.
        /// </summary>
        private static readonly Logger instance = new Logger();
        public static Logger Instance { get { return instance; } }


        private string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private Logger()
        {
            // All four levels are enabled, so every level method writes.
            level = LogLevel.Error | LogLevel.Warn | LogLevel.Info | LogLevel.Debug;

            path += @"\DewMobile\Zapya\Logs\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path += "\\ZsInstaller.log";

            try
            {
                FileInfo f = new FileInfo(path);
                // 1048576 bytes is 1 MiB; only the day of the month is compared, not the full
                // date.
                if (f.Length > 1048576 || f.CreationTime.Day != DateTime.Now.Day)
                {
                    f.Delete();

                    FileStream fs = File.Create(path);
                    fs.Flush();
                    fs.Close();
                    FileInfo f2 = new FileInfo(path);
                    // Stamps the creation time explicitly so that later day checks measure from
                    // this rotation.
                    f2.CreationTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            try
            {
                // Appending keeps earlier lines from the same day, and the separator marks the
                // start of each run.
                fd = new StreamWriter(path, append: true);
                fd.WriteLine("------------------------------");
                fd.WriteLine("New log started.");
                fd.Flush();
            }
            catch (Exception)
            {
                fd = null;
            }
        }

        public void Error(string msg)
        {
            if ((level & LogLevel.Error) != LogLevel.None)
            {
                // Frame 1 is the caller, so a call from App_Startup logs "[E]: [App_Startup]
                // message".
                System.Diagnostics.StackFrame stackFrame = new System.Diagnostics.StackFrame(1, true);
                string decorMsg = string.Format("[E]: [{0}] {1}", stackFrame.GetMethod().Name, msg);
                Flush(decorMsg);
            }
        }

        public void Warn(string msg)
        {
            if ((level & LogLevel.Warn) != LogLevel.None)
            {
                // Same decoration as Error, with the tag [W].
                System.Diagnostics.StackFrame stackFrame = new System.Diagnostics.StackFrame(1, true);
                string decorMsg = string.Format("[W]: [{0}] {1}", stackFrame.GetMethod().Name, msg);
                Flush(decorMsg);
            }
        }

        public void Info(string msg)
        {
            if ((level & LogLevel.Info) != LogLevel.None)
            {
                // Same decoration as Error, with the tag [I].
                System.Diagnostics.StackFrame stackFrame = new System.Diagnostics.StackFrame(1, true);
                string decorMsg = string.Format("[I]: [{0}] {1}", stackFrame.GetMethod().Name, msg);
                Flush(decorMsg);
            }
        }

        public void Debug(string msg)
        {
            if ((level & LogLevel.Debug) != LogLevel.None)
            {
                // Same decoration as Error, with the tag [D].
                System.Diagnostics.StackFrame stackFrame = new System.Diagnostics.StackFrame(1, true);
                string decorMsg = string.Format("[D]: [{0}] {1}", stackFrame.GetMethod().Name, msg);
                Flush(decorMsg);
            }
        }

        /// <summary>
        /// Prefixes the date (yy/MM/dd), the time (HH:mm:ss) and the managed thread id, so thread 1
        /// produces "yy/MM/dd HH:mm:ss [1] [I]: [Caller] msg".
        /// </summary>
        private void Flush(string msg)
        {
            string time = DateTime.Now.ToString("HH:mm:ss");
            string datetime = DateTime.Now.ToString("yy/MM/dd");
            string threadId = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();
            string logStr = $"{datetime} {time} [{threadId}] " + msg;
            // The lock serialises the rotation check and the write, so lines from different
            // threads do not interleave.
            lock (this)
            {
                try
                {
                    FileInfo f = new FileInfo(path);
                    if (f.Length > 1048576 || f.CreationTime.Day != DateTime.Now.Day)
                    {
                        f.Delete();

                        FileStream fs = File.Create(path);
                        fs.Flush();
                        fs.Close();

                        FileInfo f2 = new FileInfo(path);
                        f2.CreationTime = DateTime.Now;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                // Skips the write when the constructor could not open the file.
                if (fd != null)
                {
                    fd.WriteLine(logStr);
                    fd.Flush();
                }
            }
        }

    }
}
