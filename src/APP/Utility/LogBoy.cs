/*
 * Collects timestamped log lines in one process-wide buffer; the lock keeps concurrent appends and
 * reads from interleaving.
 */
using System.Text;

namespace APP.Utility;

public static class LogBoy
{
    private static readonly StringBuilder Log = new();

    public static void AddToLog(string text)
    {
        lock (Log)
        {
            Log.AppendLine($"[{DateTime.Now:HH:mm:ss}] {text}");
        }
    }

    public static string GetLog()
    {
        lock (Log)
        {
            return Log.ToString();
        }
    }
}
