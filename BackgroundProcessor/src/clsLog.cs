using System;
using System.Windows.Forms;
using System.IO;

namespace BackgroundProcessor
  {
  public abstract class clsLog
    {

    // core logging features

    #region "Form Declarations"

    // Modifier used to enable suppress used/unused warnings
    #pragma warning disable 219, 414

    public const string ClassName = "clsLog";

    #pragma warning restore 219, 414

    #endregion

    #region "Declarations/Constructor"

    public enum eLogLevel
      {
      None = 0,
      Errors = 10,
      Warning = 15,
      Normal = 20,
      Extended = 30,
      Debug = 40,
      All = 254
      }

    // properties

    public static eLogLevel LogLevel = eLogLevel.All ;   // default high log level
    public static bool LogToConsole = true;
    public static bool LogToOSEvent = false;
    public static bool LogMemAvailable = true;

    public static string LogFilename = "Log.txt";
    public static string LogFolder = "";
    public static string LogFullName = "";

    public static long MaxLogFileSizeKB = 0;

    public clsLog()
      {
      // script folder -> main folder if starts with 'file:'

      string strScriptPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\";
      if (strScriptPath.StartsWith("file:"))
        {
        strScriptPath = strScriptPath.Substring(6);
        }

      LogFolder = strScriptPath + "Logs\\";

      Init();

      }

    #endregion

    #region "Start"

    public static void Init()
      {

      // Configure Log defaults

      LogFullName = LogFolder + LogFilename;

      clsCommon.MakeFolder(LogFolder);

      }

    #endregion

    #region "Log"

    // Front ended log functions, these just make calls to 'LogText' which actually writes the text into the log file

    public static void LogAdd(string strMsg, eLogLevel Level)
      {
      // Add to the log - adding a debug level for this line

      if (LogLevel < Level) return;

      LogTextWithDate(strMsg);
      }

    public static void LogAdd(string strMsg)
      {
      // Add to the log

      if (LogLevel < eLogLevel.Normal) return;

      LogTextWithDate(strMsg);
      }

    public static void LogExt(string strMsg)
      {
      // Add Ext-ended messages to the log - these are log items that should be displayed at a high log setting for deeper tracking

      if (LogLevel < eLogLevel.Extended) return;

      LogTextWithDate("Ext: " + strMsg);
      }

    public static void LogDebug(string strMsg)
      {

      // Add Debug messages to the log
      if (LogLevel < eLogLevel.Debug) return;

      LogTextWithDate("Debug: " + strMsg);
      }

    public static void LogWarning(string strMsg)
      {

      // Add Warning messages to the log

      if (LogLevel < eLogLevel.Warning) return;

      LogTextWithDate("WARN: " + strMsg);

      }

    public static void LogError(string strMsg)
      {

      // Add Error messages to the log

      if (LogLevel < eLogLevel.Errors) return;

      LogTextWithDate("ERROR: " + strMsg);

      }

    public static void LogBlank()
      {

      // Add a blank line to the log

      if (LogLevel < eLogLevel.Normal) return;

      LogText("");

      }

    public static void LogLine()
      {

      // Add a separator line to the log

      if (LogLevel < eLogLevel.Normal) return;

      LogText("-------------------------");

      }

    public static void LogText(string Msg)
      {

      // Write text values to the log file

      LogText(Msg, LogFullName);

      }

    public static void LogTextWithDate(string Msg)
      {

      // Write text values with date into the log file to the default LogFile

      LogText(DateTime.Now.ToString() + " - " + Msg, LogFullName);

      }

    public static void LogTextWithDate(string Msg, string FileName)
      {

      // Write text values with date into the given log file

      LogText(DateTime.Now.ToString() + " - " + Msg, FileName);

      }

    public static void LogText(string Msg, string FileName)
      {

      // Write log

      byte retries = 0;

      LogConsole(Msg);

      if (string.IsNullOrEmpty(FileName)) return;

      while (true)
        {
        try
          {
          using (StreamWriter sw1 = File.AppendText(FileName))
            {
            sw1.WriteLine(Msg);
            sw1.Close();
            }
          }
        catch
          {
          // try a few times again [IO no retry bug]
          retries += (byte)1;
          if (retries > 2)
            {
            break;
            }
          else
            {
            System.Threading.Thread.Sleep(1000);

            if (!Msg.Contains("(retry)")) Msg = Msg + " (retry)";

            continue;
            }
          }

        break;

        }

      }

    public static bool PurgeLogFile()
      {

      // Remove the log file if it exceeds tha max size setting

      bool blnReturn = false;

      string strReason = "";

      long MaxLogFileSize = MaxLogFileSizeKB * 1024;

      try
        {

        if (MaxLogFileSize < 1) return false;

        if (clsCommon.GetFileLength(LogFullName) < MaxLogFileSize) return false;

        // move to the purge name

        string strPurgeFilename = LogFolder + Path.GetFileNameWithoutExtension(LogFullName) + " (purged)" + Path.GetExtension(LogFullName);

        LogAdd("Log file purged to backup file: " + strPurgeFilename);

        if (!clsCommon.DeleteFile(strPurgeFilename, out strReason))
          {
          LogError("clsLog - PurgeLogFile - unable to delete target file name - " + strReason);
          return false;
          }

        if (!clsCommon.MoveFile(LogFullName, strPurgeFilename, out strReason))
          {
          LogError("clsLog - PurgeLogFile - unable to move (rename) log file name - " + strReason);
          return false;
          }

        LogAdd("Log file was purged - backup file: " + strPurgeFilename);

        blnReturn = true;
        }
      catch (Exception ex)
        {
        clsDisplay.Unhandled(ex, "clsLog - PurgeLogFile");
        }

      return blnReturn;

      }

    public static void LogConsole(string strMsg)
      {

      // send regular console messages to the log

      try
        {
        if (LogToConsole)
          {
          Console.WriteLine( strMsg );
          }
        }
      catch { }

      }

    public static void InternalError(string strMsg)
      {

      // Writes a log internal error (called by clsDisplay)

      LogError("(internal) " + strMsg);

      }

    #endregion

    #region "Unhandled Exception"

    public static void Unhandled(Exception ex)
      {

      LogUnhandled(ex, "");

      }

    public static void LogUnhandled(Exception ex, string strNewMsg)
      {

      // Writes a clean message version of an exception to the log file

      try
        {

        string strMsg = ex.Message + "\r\n";

        if (!string.IsNullOrEmpty(strNewMsg)) strMsg = strMsg + strNewMsg + "\r\n";

        strMsg = strMsg + ex.GetType().ToString() + "\r\n";
        strMsg = strMsg + ex.StackTrace + "\r\n";

        LogError("(exception) " + strMsg);

        }
      catch { }   // no interruption

      }

    #endregion

    #region "Windows Event Log"

    // Windows OS event log writer

    public static void LogWinAdd(string msg)
      {

      if (!LogToOSEvent) return;

      // This will create the Application Event Log Source for your application's executable name
      if (!System.Diagnostics.EventLog.SourceExists(clsObjects.ServerName))
        System.Diagnostics.EventLog.CreateEventSource(clsObjects.ServerName, "Application");

      System.Diagnostics.EventLog WinLog = new System.Diagnostics.EventLog();
      WinLog.Source = clsObjects.ServerName; // This must be the same Source specified above
      WinLog.WriteEntry(msg, System.Diagnostics.EventLogEntryType.Information);
      WinLog.Dispose();

      }

    public static void LogWinError(string msg)
      {

      if (!LogToOSEvent) return;

      // This will create the Application Event Log Source for your application's executable name
      if (!System.Diagnostics.EventLog.SourceExists(clsObjects.ServerName))
        System.Diagnostics.EventLog.CreateEventSource(clsObjects.ServerName, "Application");

      System.Diagnostics.EventLog WinLog = new System.Diagnostics.EventLog();
      WinLog.Source = clsObjects.ServerName; // This must be the same Source specified above
      WinLog.WriteEntry(msg, System.Diagnostics.EventLogEntryType.Error);
      WinLog.Dispose();

      }

    public static void LogWinWarn(string msg)
      {

      if (!LogToOSEvent) return;

      // This will create the Application Event Log Source for your application's executable name
      if (!System.Diagnostics.EventLog.SourceExists(clsObjects.ServerName))
        System.Diagnostics.EventLog.CreateEventSource(clsObjects.ServerName, "Application");

      System.Diagnostics.EventLog WinLog = new System.Diagnostics.EventLog();
      WinLog.Source = clsObjects.ServerName; // This must be the same Source specified above
      WinLog.WriteEntry(msg, System.Diagnostics.EventLogEntryType.Warning);
      WinLog.Dispose();

      }

    public static void DeleteWindowsEventSource()
      {

      // This removes the associated event source, and its log unless that is the shared Application log

      if (!LogToOSEvent) return;

      if (System.Diagnostics.EventLog.SourceExists(clsObjects.ServerName))
        {
        string LogName = System.Diagnostics.EventLog.LogNameFromSourceName(clsObjects.ServerName, ".");
        System.Diagnostics.EventLog.DeleteEventSource(clsObjects.ServerName);
        if (LogName != "Application") System.Diagnostics.EventLog.Delete(LogName);
        }

      }

    #endregion

    #region "Performance Logging"

    public static void LogPerformance(string msg, eLogLevel Level)
      {

      // Log the message with the processor use, and the available memory when asked for

      if (LogLevel < Level) return;

      try
        {
        string strMsg = msg + " - CPU: " + (clsObjects.CPUCounter == null ? 0 : clsObjects.CPUCounter.NextValue()).ToString("0") + "%";

        if (LogMemAvailable) strMsg = strMsg + " - Memory Available: " + clsObjects.GetAvailableRAM().ToString() + " MB";

        LogTextWithDate("Performance: " + strMsg);
        }
      catch (Exception ex)
        {
        LogUnhandled(ex, "clsLog - LogPerformance");
        }

      }

    #endregion

    }

  }
