/*
 * Keeps the product's license state: connection settings for a license server, the decrypted
 * contents of a local license file, and the resulting status and dates. AutoSetup copies the
 * server settings from clsObjects and validates them. LoadLicense then checks the local file
 * against the node, product and machine name. StartLicenseSync asks the server over .NET Remoting,
 * rewrites the license file and records dates in the INI file. Each public method starts with
 * SetupMethod and reports failure through a false return and LastError. LicenseStatus, ExpireDate
 * and the two unique IDs live in fields shared between calls, so the IDs that LoadLicense reads
 * are the ones StartLicenseSync sends.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.IO;

namespace BackgroundProcessor
  {
  public class clsLicense
    {

    // Methods dealing with license status for the current product.

    #region "Form Declarations"

    // Modifier used to enable suppress used/unused warnings
    #pragma warning disable 219, 414

    public const string ClassName = "clsLicense";

    #pragma warning restore 219, 414

    #endregion

    #region "Declarations"

    public string LicenseSyncIP = "";
    public long LicenseSyncPort = 0;
    public long LicenseSyncNodeID = 0;
    public string LicenseSyncPassword = "";
    public long LicenseSyncProductID = 0;

    /// <summary>
    /// Key for the file ciphers, passed to both ciphers when LoadLicense decrypts and used when
    /// StartLicenseSync writes, so the same key must be given for both.
    /// </summary>
    public string LicenseEncryptionKey = "";   // used to decrypt/encrypt

    /// <summary>
    /// Built once from clsObjects.AppPath when the object is created, so a later change to AppPath
    /// does not move it.
    /// </summary>
    public string LicenseFile = clsObjects.AppPath + "License.txt";

    /// <summary>
    /// Starts as Unlicensed; LoadLicense resets it to Unlicensed on entry and leaves it there on
    /// every early failure.
    /// </summary>
    public clsLicense.eLicenseStatus LicenseStatus = clsLicense.eLicenseStatus.Unlicensed;
    public DateTime ExpireDate = DateTime.MinValue;
    public DateTime ObtainDate = DateTime.MinValue;

    public Exception LastException = null;
    public string LastError = "";
    public string LastMethod = "";

    SharedLicTypes.IFileSynchronizationService serviceClient = null;
    string LicenseServerEncryptKey = "YOUR_LICENSE_SERVER_KEY";
    /// <summary>
    /// This ID and SyncUniqueID below stay empty until LoadLicense reads them from the file or
    /// StartLicenseSync takes them from the server reply. Their current values are sent on the next
    /// sync.
    /// </summary>
    string ClientUniqueID = "";
    string SyncUniqueID = "";

    #endregion

    #region "Methods"

    public clsLicense(string EncryptionKey)  // constructor
      {

      SetupMethod("clsLicense constructor");

      try
        {

        // A blank key is only logged; the object is still built and the key is stored as given.
        if (string.IsNullOrEmpty(EncryptionKey))
          {
          clsLog.LogError("clsLicense - clsLicense constructor - Blank Encyption key");
          }

        LicenseEncryptionKey = EncryptionKey;

        }
      catch (Exception ex)
        {
        LastError = "clsLicense - clsLicense constructor - " + ex.Message;
        LastException = ex;
        clsDisplay.Unhandled(ex, "clsLicense - clsLicense constructor");
        }

      }

    public bool AutoSetup()
      {

      // Load license properties and validate.
      // Return TRUE on success

      bool blnReturn = false;

      SetupMethod("AutoSetup");
      LastError = "";

      try
        {

        LicenseSyncIP = clsObjects.LicenseSyncIP;
        LicenseSyncPort = clsObjects.LicenseSyncPort;
        LicenseSyncNodeID = clsObjects.LicenseSyncNodeID;
        LicenseSyncPassword = clsObjects.LicenseSyncPassword;
        // The product ID is fixed at 1, which passes the product check in TestLicenseProperties
        // and is compared against the ProductID stored in the license file.
        LicenseSyncProductID = 1;

        // TestLicenseProperties calls SetupMethod again, so after AutoSetup LastMethod reads Init
        // and LastError holds only its message.
        blnReturn = TestLicenseProperties();

        }
      catch (Exception ex)
        {
        LastError = "clsLicense - AutoSetup - " + ex.Message;
        LastException = ex;
        clsDisplay.Unhandled(ex, "clsLicense - AutoSetup");
        }

      return blnReturn;

      }

    public bool TestLicenseProperties()
      {

      bool blnReturn = false;

      SetupMethod("Init");

      try
        {

        // Need Sync Server IP, License Server port, License Node/Password

        LicenseSyncIP = LicenseSyncIP.Trim().ToUpper();
        // The IP, and the password below, are trimmed and upper-cased in place, so
        // StartLicenseSync builds its connection string and sends the password in these normalized
        // forms. The checks stop at the first failure, leaving only that message in LastError.
        if (string.IsNullOrEmpty(LicenseSyncIP))
          {
          LastError = "clsLicense - Init - Sync License IP is not specified";
          return blnReturn;
          }

        LicenseSyncPassword = LicenseSyncPassword.Trim().ToUpper();
        if (string.IsNullOrEmpty(LicenseSyncPassword))
          {
          LastError = "clsLicense - Init - Sync License Password is not specified";
          return blnReturn;
          }

        if (LicenseSyncPort < 1)
          {
          LastError = "clsLicense - Init - Sync License Port is invalid";
          return blnReturn;
          }

        if (LicenseSyncNodeID < 1)
          {
          LastError = "clsLicense - Init - Sync License Node ID is invalid";
          return blnReturn;
          }

        if (LicenseSyncProductID < 1)
          {
          LastError = "clsLicense - Init - Sync License Product ID is invalid";
          return blnReturn;
          }

        blnReturn = true;

        }
      catch (Exception ex)
        {
        LastError = "clsLicense - Init - " + ex.Message;
        LastException = ex;
        clsDisplay.Unhandled(ex, "clsLicense - Init");
        }

      return blnReturn;

      }

    public bool LoadLicense()
      {

      // Load and validate the license file.
      // Return TRUE if loaded and valid.

      bool blnReturn = false;
      string strLine1 = "";
      string strLine2 = "";

      IniFile INI = new IniFile(clsObjects.INIFileName);     // used to update the INI file

      SetupMethod("LoadLicense");

      try
        {

        LicenseStatus = clsLicense.eLicenseStatus.Unlicensed;
        ExpireDate = DateTime.MinValue;

        // The node and product IDs are filled by AutoSetup, so AutoSetup or direct field settings
        // must come before this call.
        if (LicenseSyncNodeID < 1)
          {
          LastError = "clsLicense - LoadLicense - Sync License Node ID is invalid";
          return blnReturn;
          }

        if (LicenseSyncProductID < 1)
          {
          LastError = "clsLicense - LoadLicense - Sync License product ID is invalid";
          return blnReturn;
          }

        if (!clsCommon.FileExists(LicenseFile))
          {
          LastError = "clsLicense - LoadLicense - License file not found";
          return blnReturn;
          }

        // Two license lines, one encrypted one with Blowfish and the other UpBlowfish

        StreamReader sr = File.OpenText(LicenseFile);
        try
          {
          // An empty or one-line file leaves the missing lines as empty strings rather than null.
          if (!sr.EndOfStream)
            {
            strLine1 = sr.ReadLine();
            }
          if (!sr.EndOfStream)
            {
            strLine2 = sr.ReadLine();
            }
          }
        finally
          {
          if (sr != null) sr.Dispose();
          }

        // Decrypt

        if (string.IsNullOrEmpty(strLine1))
          {
          LastError = "clsLicense - LoadLicense - License file missing License Line 1";
          return blnReturn;
          }

        // The first line must be present, but the fields checked below all come from the decrypted
        // second line.
        BlowfishSimple bf = new BlowfishSimple(this.LicenseEncryptionKey);
        strLine1 = bf.Decrypt(strLine1);
        if (strLine1 == null) strLine1 = "";
        bf = null;

        UpwardBlowfish.UpBlowfishClass bf2 = new UpwardBlowfish.UpBlowfishClass();
        strLine2 = bf2.UpDecryptBlowfish(strLine2, this.LicenseEncryptionKey);
        bf2 = null;
        if (strLine2 == null) strLine2 = "";

        // The decrypted second line is parsed into named fields with an empty key, matching the
        // keyless encoder that StartLicenseSync uses for the file.
        clsStringCode obj = new clsStringCode(strLine2, "");
        ClientUniqueID = obj.GetString("ClientUniqueID").ToUpper();
        SyncUniqueID = obj.GetString("SyncUniqueID").ToUpper();
        ObtainDate = obj.GetDateTime("ObtainDate");

        if (obj.GetInt64("NodeID") != LicenseSyncNodeID)
          {
          LastError = "clsLicense - LoadLicense - Status value - Node ID Mismatch";
          return blnReturn;
          }

        if (obj.GetInt64("ProductID") != LicenseSyncProductID)
          {
          LastError = "clsLicense - LoadLicense - Status value - Product ID Mismatch";
          return blnReturn;
          }

        // Both sides are upper-cased, and StartLicenseSync stores the trimmed machine name, so a
        // file copied to a machine with another name fails here.
        if (obj.GetString("ComputerName").ToUpper() != Environment.MachineName.Trim().ToUpper())
          {
          LastError = "clsLicense - LoadLicense - Status value - Computer Name Mismatch";
          return blnReturn;
          }

        // In the default unchecked context, casting Int64 to this byte-based enum keeps only the
        // low byte; for example, 258 would become Full.
        LicenseStatus = (clsLicense.eLicenseStatus)obj.GetInt64("LicenseStatus");

        ExpireDate = obj.GetDateTime("ExpireDate");
        // The expiry is compared with local time. For example, a file dated yesterday sets Expire
        // and returns false even if the stored status was Full.
        if (ExpireDate < DateTime.Now)
          {
          LicenseStatus = clsLicense.eLicenseStatus.Expire;
          LastError = "clsLicense - LoadLicense - License has Expired";
          return blnReturn;
          }

        blnReturn = true;

        }
      catch (Exception ex)
        {
        LastError = "clsLicense - LoadLicense - " + ex.Message;
        LastException = ex;
        clsDisplay.Unhandled(ex, "clsLicense - LoadLicense");
        }

      return blnReturn;

      }

    /// <summary>
    /// Values travel as Int64 in both the server reply and the license file and are cast back;
    /// GetLicenseStatusString gives the INI text for each member.
    /// </summary>
    public enum eLicenseStatus : byte
      {
      Unlicensed = 0,
      Demo = 1,
      Full = 2,
      Expire = 98
      }

    public bool StartLicenseSync()
      {

      // Obtain a license for the product from the license server.

      bool blnReturn = false;

      string strConnectionString;
      string strReturnValue = "";

      IniFile INI = new IniFile(clsObjects.INIFileName);     // used to update the INI file

      SetupMethod("StartLicenseSync");

      try
        {

        // License server communication

        strConnectionString = "tcp://" + LicenseSyncIP + ":" + LicenseSyncPort.ToString() + "/server.rem";
        // RemotingServices.Connect only builds a proxy, so network failures show up at the
        // GetLicense call and end in the catch below.
        serviceClient = (SharedLicTypes.IFileSynchronizationService)RemotingServices.Connect(typeof(SharedLicTypes.IFileSynchronizationService), strConnectionString);

        clsLog.LogAdd("Contacting License Server");

        // The request is encoded with LicenseServerEncryptKey, and the reply is decoded with the
        // same key.
        clsStringCode sc = new clsStringCode("", LicenseServerEncryptKey);
        sc.AddField("NodeID", LicenseSyncNodeID);
        sc.AddField("Password", this.LicenseSyncPassword);
        sc.AddField("ProductID", LicenseSyncProductID);
        sc.AddField("SoftwareVersion", clsObjects.SoftwareVersion);
        sc.AddField("ReleaseDate", clsObjects.ReleaseDate);
        sc.AddField("MemoryFree", clsObjects.GetAvailableRAM());
        sc.AddField("ComputerName", Environment.MachineName.Trim().ToUpper());
        sc.AddField("ClientUniqueID", this.ClientUniqueID);
        sc.AddField("SyncUniqueID", this.SyncUniqueID);
        sc.AddField("NodeDateTime", DateTime.Now);

        strReturnValue = serviceClient.GetLicense(sc.Encode());

        clsStringCode sc2 = new clsStringCode(strReturnValue, LicenseServerEncryptKey);
        if (sc2.IsEmpty())
          {
          LastError = "clsLicense - StartLicenseSync - License Server did not respond or data was invalid";
          clsLog.LogAdd(LastError);
          return blnReturn;
          }

        // Version update required?
        if (sc2.GetBoolean("Version"))
          {
          // A version flag stops the sync before the status is read. The server's message and
          // update link are shown in a balloon and also left in LastError, so EndSync repeats
          // them.
          LastError = sc2.GetString("msg") + "  " + sc2.GetString("UpdateURL");
          clsDisplay.ShowBalloon(LastError, clsObjects.ProgramName, 120, ToolTipIcon.Error);
          return blnReturn;
          }

        // Server error?
        if (!sc2.GetBoolean("Status"))
          {
          LastError = "clsLicense - StartLicenseSync - License Server Status - " + sc2.GetString("msg");
          clsLog.LogAdd(LastError);
          return blnReturn;
          }

        // Match License/Sync NodeID

        if (sc2.GetInt64("NodeID") != LicenseSyncNodeID)
          {
          LastError = "clsLicense - StartLicenseSync - Sync/License Node ID mis-match";
          clsLog.LogAdd(LastError);
          return blnReturn;
          }

        clsLog.LogAdd("License server contacted");

        // License updates

        ExpireDate = sc2.GetDateTime("ExpireDate");
        // Kept in a local so the Unlicensed case can zero it before it is written to the file.
        Int64 intProductID = sc2.GetInt64("ProductID");
        ClientUniqueID = sc2.GetString("ClientUniqueID");
        SyncUniqueID = sc2.GetString("SyncUniqueID");

        LicenseStatus = (clsLicense.eLicenseStatus)sc2.GetInt64("LicenseStatus");
        // Statuses other than Demo, Full and Unlicensed, including Expire, pass through without a
        // log line and are written to the file as received.
        switch (LicenseStatus)
          {
          case clsLicense.eLicenseStatus.Demo:
            clsLog.LogAdd("License is demo - Expires: " + ExpireDate.ToString());
            break;
          case clsLicense.eLicenseStatus.Full:
            clsLog.LogAdd("License is full - Expires: " + ExpireDate.ToString());
            break;
          case clsLicense.eLicenseStatus.Unlicensed:
            // LastError is set here, yet the method still writes the file and returns true, so
            // EndSync reports errors for a sync that completed but came back unlicensed.
            LastError = "License is unlicensed - " + sc2.GetString("Msg");
            intProductID = 0;
            // MinValue then trips the expiry check below, so an unlicensed reply ends as Expire in
            // memory and as Expired in the INI, while the file keeps status 0.
            ExpireDate = DateTime.MinValue;
            clsLog.LogAdd(LastError);
            break;
          }

        // Prepare license file (encrypted twice, once each way 'Blowfish' and 'UpBlowfish')

        ObtainDate = DateTime.Now;

        // Holds the same fields that LoadLicense checks, encoded without a key; the file's
        // protection is the two ciphers applied below.
        clsStringCode sc3 = new clsStringCode("", "");
        sc3.AddField("NodeID", LicenseSyncNodeID);
        sc3.AddField("ProductID", intProductID);
        sc3.AddField("ClientUniqueID", ClientUniqueID);
        sc3.AddField("SyncUniqueID", SyncUniqueID);
        sc3.AddField("ComputerName", Environment.MachineName.Trim().ToUpper());
        sc3.AddField("ObtainDate", ObtainDate);
        sc3.AddField("ExpireDate", ExpireDate);
        sc3.AddField("ExpireDateStr", ExpireDate.ToString());
        sc3.AddField("LicenseStatus", (Int64)LicenseStatus);

        // Write into the license file

        UpwardBlowfish.UpBlowfishClass bf2 = new UpwardBlowfish.UpBlowfishClass();
        bf2.UpSetBlowfishKey(this.LicenseEncryptionKey);

        BlowfishSimple bf = new BlowfishSimple(this.LicenseEncryptionKey);

        // Write the file with 2 encrypted values, each via a different Blowfish algorithm

        StreamWriter sw1 = File.CreateText(LicenseFile);
        try
          {
          // Both lines carry the same encoded text, each passed through a different cipher, and
          // LoadLicense reads the fields back from the second.
          string strData = sc3.Encode();
          strData = bf.Encrypt(strData);
          sw1.WriteLine(strData);
          strData = "";

          // Encrypt and write the second line

          string strData2 = sc3.Encode();
          strData2 = bf2.UpEncryptBlowfish(strData2, "");
          sw1.WriteLine(strData2);
          strData2 = "";
          }
        finally
          {
          if (sw1 != null) ((IDisposable)sw1).Dispose();
          }

        bf2 = null;
        bf = null;

        // Check License Expired

        if (ExpireDate < DateTime.Now)
          {
          // Only the in-memory status changes here. The file already holds the server's status,
          // and LoadLicense flags the expiry itself on the next load.
          LicenseStatus = clsLicense.eLicenseStatus.Expire;
          }

        // Update INI

        INI.Write("License", "ObtainDate", ObtainDate.ToString());
        // Dates are written as DateTime.ToString text, which IniFile.ReadDate parses through its
        // date branch.
        INI.Write("License", "ExpireDate", ExpireDate.ToString());
        INI.Write("License", "Type", GetLicenseStatusString(LicenseStatus));

        clsDisplay.Note("License obtained");

        blnReturn = true;

        }
      catch (Exception ex)
        {
        // Nothing is displayed here; the message reaches the user through EndSync in the finally
        // block.
        LastError = "clsLicense - StartLicenseSync - " + ex.Message;
        LastException = ex;
        }
      finally
        {
        // the early returns above come through here too, so a refusal is shown
        EndSync();
        }

      return blnReturn;

      }

    public void EndSync()
      {

      try
        {

        // Success is judged only by whether LastError is empty, not by the caller's result. Any
        // failure while displaying is swallowed.
        if (!string.IsNullOrEmpty(LastError))
          {
          clsDisplay.Error(LastError);
          clsDisplay.Note("LICENSE SYNC ERROR(S) DETECTED");
          }
        else
          {
          clsDisplay.Note("License sync completed successfully");
          }

        }
      catch { }

      }

    /// <summary>
    /// Any value outside the four members, such as a cast from an unexpected stored number, maps to
    /// Unknown.
    /// </summary>
    public string GetLicenseStatusString(clsLicense.eLicenseStatus LicenseStatus)
      {
      // Return the license status as a string

      switch (LicenseStatus)
        {
        case clsLicense.eLicenseStatus.Demo:
          return "Demo";
        case clsLicense.eLicenseStatus.Expire:
          return "Expired";
        case clsLicense.eLicenseStatus.Full:
          return "Full";
        case clsLicense.eLicenseStatus.Unlicensed:
          return "Unlicensed";
        default:
          return "Unknown";
        }

      }

    #endregion

    #region "Utility Functions"

    /// <summary>
    /// Called at the start of each public method so that LastError and LastException describe only
    /// the latest call.
    /// </summary>
    private void SetupMethod(string MethodName)
      {

      // Used to prepare for tracking errors when executing a new method

      LastException = null;
      LastError = "";
      LastMethod = MethodName;

      }

    #endregion

    }

  }
