 /*
  * Stores named values in one flat string, where each field is appended as "@@NAME=value". Names
  * are trimmed and upper-cased, and any "@@" or "=" inside a value is escaped. Encode turns line
  * breaks into markers and, when a key is set, passes the result through MyBlow. Init undoes these
  * steps in reverse order, so the single line written by WriteToFile or AppendToFile can be read
  * back by ReadFromFile with the same key. Every typed getter goes through GetString and returns 0
  * or the default when a field is missing or its text isn't numeric.
  */
 using System;

namespace BackgroundProcessor
{

public class clsStringCode{
    #region "Constants"
    public const string ClassName = "clsStringCode";    //used for error handling
    #endregion "Constants"

    /// <summary>
    /// The escaped forms contain neither "@@" nor "=", so escaped values never split fields, and
    /// GetString can reverse the escaping.
    /// </summary>
    private const string Delimiter = "@@";
    private const string encDelimiter = "@~~";
    private const string SubDelimiter = "=";
    private const string encSubDelimiter = "$~~";
    public string RawData = "";
    public string Filename = "";
    /// <summary>
    /// Kept so that ReadFromFile can decode the file with the same key the object was built with.
    /// </summary>
    private string EncryptKey = "";

    private char[] chrDelimiter = null;
    private char[] chrSubDelimiter = null;

    /// <summary>
    /// Null means plain text. Only SetupEncryption sets it, from a non-blank key.
    /// </summary>
    private BlowfishSimple MyBlow = null;

    #region "Constructors\Destructors\Initializers"

    public clsStringCode() {
        Init("", "");
    }
    public clsStringCode(string aData) {
        Init(aData, "");
    }
    public clsStringCode(string aData, string aKey) {
        Init(aData, aKey);
    }

    /// <summary>
    /// Decryption has to come before the line-break markers are restored, mirroring Encode, which
    /// replaces the breaks first and encrypts last.
    /// </summary>
    private void Init(string aData, string aKey) {
        chrDelimiter = Delimiter.ToCharArray();
        chrSubDelimiter = SubDelimiter.ToCharArray();

        //only if databse is encrypted is encryption on
        SetupEncryption(aKey);
        // Empty input is never decrypted, so it leaves RawData as "".
        if ((MyBlow != null) & !string.IsNullOrEmpty(aData)) {
            RawData = MyBlow.Decrypt(aData);
        } else {
            RawData = aData;
        }

        //Newlines and returns are encoded for the text file format.  Replace them with the real characters here
        RawData = RawData.Replace("|~~", "\n");
        RawData = RawData.Replace("||~", "\r");
    }
    #endregion "Constructors\Destructors\Initializers"

    /// <summary>
    /// Changing the key affects later Encode and ReadFromFile calls only; RawData already decoded
    /// stays as it is.
    /// </summary>
    public void SetupEncryption(string NewKey) {
        EncryptKey = NewKey;
        if (string.IsNullOrEmpty(EncryptKey)) {
            MyBlow = null;
        } else {
            MyBlow = new BlowfishSimple(EncryptKey);
        }
    }
    #region "Methods"

    public void Clear() {
        RawData = "";
    }

    public bool IsEmpty() {
        return string.IsNullOrEmpty(RawData);
    }

    public void AddField(string FieldName, string Value) {

        try {
            FieldName = FieldName.Trim().ToUpper();
            //can't have blank fieldname or the fieldname can NOT contain the delimiter!
            if (string.IsNullOrEmpty(FieldName)) {
                return;
            }
            if (FieldName.IndexOf(Delimiter) > -1) {
                clsLog.LogError("clsStringCode - AddField - Can't encode string - Fieldname Invalid - " + FieldName + "=" + Value);
                return;
            }

            //encode the Delimiter and SubDelimiter in the string value...  (Need to do this both in here and GetString)
            Value = Value.Replace(Delimiter, encDelimiter);
            Value = Value.Replace(SubDelimiter, encSubDelimiter);

            //add the delimiter, FieldName and SubDelimiter + Value to the rawdata...
            RawData += Delimiter + FieldName + SubDelimiter + Value;
        } catch (Exception ex) {
            clsDisplay.Unhandled(ex, FieldName);
        }

    }
    public void AddField(string FieldName, bool Value) {
        // Stored as "1" or "0", which GetBoolean reads back as true or false.
        if (Value) AddField(FieldName, "1"); else AddField(FieldName, "0");
    }
    public void AddField(string FieldName, long Value) {
        AddField(FieldName, Value.ToString());
    }
    public void AddField(string FieldName, ulong Value) {
        AddField(FieldName, Value.ToString());
    }
    public void AddField(string FieldName, int Value) {
        AddField(FieldName, Value.ToString());
    }
    public void AddField(string FieldName, float Value) {
        AddField(FieldName, Value.ToString());
    }
    public void AddField(string FieldName, decimal Value) {
        AddField(FieldName, Value.ToString());
    }
    public void AddField(string FieldName, DateTime Value) {
        // Stored as the number from clsCommon.DateToTicks, so that GetDateTime can turn it back
        // with TicksToDate.
        AddField(FieldName, clsCommon.DateToTicks(Value));
    }
    public void AddFieldNow(string FieldName) {
        AddField(FieldName, DateTime.Now);
    }

    /// <summary>
    /// RawData itself is left unchanged; only the returned copy is converted and optionally
    /// encrypted.
    /// </summary>
    public string Encode() {
        var EncodedData = RawData;

        //Newlines and returns break the text reading/writing, so encode them
        EncodedData = EncodedData.Replace("\n", "|~~");
        EncodedData = EncodedData.Replace("\r", "||~");

        if (MyBlow != null) {
            return MyBlow.Encrypt(EncodedData);
        } else {
            return EncodedData;
        }
    }
    public string GetString(string FieldName) {

        string strRet = "";

        try {
            FieldName = FieldName.Trim().ToUpper();
            if (string.IsNullOrEmpty(FieldName)) {
                clsLog.LogError("clsStringCode - GetString - Can't decode string - Fieldname Blank");
                return "";
            }
            if (FieldName.IndexOf(Delimiter) > -1) {
                clsLog.LogError("clsStringCode - GetString - Can't decode string - Fieldname Invalid - " + FieldName);
                return "";
            }

            //Convert the data to an array (in a run of at-signs the last two are the delimiter, so a value may end in one)
            var values = System.Text.RegularExpressions.Regex.Split(RawData, Delimiter + "(?!@)");

            foreach (var Data in values) {
                //split this out...   The left side is the string value
                var part = Data.Split(chrSubDelimiter);
                if (part[0].Trim().ToUpper() == FieldName) {
                    strRet = part[1];

                    //decode the Delimiter and SubDelimiter in the string value...  (Need to do this both in here and AddField)
                    strRet = strRet.Replace(encDelimiter, Delimiter);
                    strRet = strRet.Replace(encSubDelimiter, SubDelimiter);

                    return strRet;
                }

            }
        } catch (Exception ex) {
            clsDisplay.Unhandled(ex, FieldName);
        }

        //hmm... didn't find it...
        return "";
    }

    //Get the field as a....
    public bool GetBoolean(string FieldName) {
        var arStr = GetString(FieldName);
        if (clsCommon.IsNumeric(arStr)) {
            //any non-zero number = true
            if (Convert.ToDecimal(arStr) != 0) {
                return true;
            } else {
                return false;
            }
        } else {
            return false;
        }
    }
    public long GetLong(string FieldName) {
        var arStr = GetString(FieldName);
        if (clsCommon.IsNumeric(arStr)) {
            return Convert.ToInt64(arStr);
        } else {
            return 0;
        }
    }
    public UInt64 GetULong(string FieldName) {
        var arStr = GetString(FieldName);
        if (clsCommon.IsNumeric(arStr)) {
            return Convert.ToUInt64(arStr);
        } else {
            return 0;
        }
    }
    public long GetInt64(string FieldName) {
        var arStr = GetString(FieldName);
        if (clsCommon.IsNumeric(arStr)) {
            return Convert.ToInt64(arStr);
        } else {
            return 0;
        }

    }
    public int GetInt32(string FieldName) {
        var arStr = GetString(FieldName);
        if (clsCommon.IsNumeric(arStr)) {
            return Convert.ToInt32(arStr);
        } else {
            return 0;
        }
    }
    public int GetInt(string FieldName) {
        var arStr = GetString(FieldName);
        if (clsCommon.IsNumeric(arStr)) {
            return Convert.ToInt32(arStr);
        } else {
            return 0;
        }
    }
    public byte GetByte(string FieldName) {
        var arStr = GetString(FieldName);
        if (clsCommon.IsNumeric(arStr)) {
            return Convert.ToByte(arStr);
        } else {
            return 0;
        }
    }
    public decimal GetDecimal(string FieldName) {
        var arStr = GetString(FieldName);
        if (clsCommon.IsNumeric(arStr)) {
            return Convert.ToDecimal(arStr);
        } else {
            return 0;
        }
    }
    /// <summary>
    /// A missing field returns default(DateTime) rather than the current time.
    /// </summary>
    public DateTime GetDateTime(string FieldName) {
        var arStr = GetString(FieldName);
        if (clsCommon.IsNumeric(arStr)) {
            return clsCommon.TicksToDate(Convert.ToInt64(arStr));
        } else {
            return default(DateTime);
        }
    }

    public bool WriteToFile() {
        var bRet = false;
        if (string.IsNullOrEmpty(Filename)) {
            return false;
        }

        try {
            // CreateText replaces any existing file, so the file then holds only this one encoded
            // line.
            using (var oLogFile = System.IO.File.CreateText(Filename)) {
                oLogFile.WriteLine(Encode());
                oLogFile.Close();
            }
            bRet = true;
        } catch (Exception ex) {
            clsDisplay.Unhandled(ex, Filename);
        }

        return bRet;
    }
    public bool AppendToFile() {
        bool bRet = false;
        if (string.IsNullOrEmpty(Filename)) {
            return false;
        }

        try {
            // Each call adds another line, but ReadFromFile reads only the first line of the file.
            using (System.IO.StreamWriter oLogFile = System.IO.File.AppendText(Filename)) {
                oLogFile.WriteLine(Encode());
                oLogFile.Close();
            }
            bRet = true;
        } catch (Exception ex) {
            clsDisplay.Unhandled(ex, Filename);
        }

        return bRet;
    }

    public bool ReadFromFile() {
        bool bRet = false;
        if (string.IsNullOrEmpty(Filename)) {
            return false;
        }

        try {
            // If the file is missing, opening it throws, and the catch returns false with RawData
            // left as it was.
            System.IO.StreamReader oFile = System.IO.File.OpenText(Filename);
            string strData = oFile.ReadLine();
            oFile.Close();
            // If the file is empty ReadLine gives null, which reads as no data.
            Init(strData ?? "", EncryptKey);
            bRet = true;
        } catch (Exception ex) {
            clsDisplay.Unhandled(ex, Filename);
        }

        return bRet;
    }
    public bool DeleteFile() {
        if (string.IsNullOrEmpty(Filename)) {
            return false;
        }
        // Only the file on disk is removed; RawData is kept.
        return clsCommon.DeleteFile(Filename);
    }

    #endregion "Methods"
}
        
}
