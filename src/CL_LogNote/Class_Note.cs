/*
 * Appends time-stamped lines to one text file per day in a Log folder beside the program.
 */
using System;
using System.IO;

namespace CL_LogNote
{
    /// <summary>
    /// 日志：每天一个文件，程序目录下 Log\yyyy-MM-dd.txt
    /// </summary>
    public class Class_Note
    {
        static readonly Class_Note _instance = new Class_Note();

        public static Class_Note Instance
        {
            get { return _instance; }
        }

        public void ShowNote(string note)
        {
            DateTime now = DateTime.Now;
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            // The lock serializes appends from several threads; now is read once, so a line's
            // stamp and its file name always share a date.
            lock (this)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, now.ToString("yyyy-MM-dd") + ".txt"), now.ToString("HH:mm:ss.fff ") + note + Environment.NewLine);
            }
        }
    }
}
