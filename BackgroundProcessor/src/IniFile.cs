/*
 * Wraps the Windows private-profile API so callers can store and fetch typed values by section and
 * key in one INI file. The constructor fixes the file path. Every Write overload turns its value
 * into text before handing it to WritePrivateProfileString, and every typed reader goes through
 * Read, which fetches raw text with GetPrivateProfileString. Typed readers fall back to 0, false
 * or DateTime.MinValue when the text fails the clsCommon checks. Bools and dates are stored in
 * forms their readers parse back: 1 or 0, and a tick count.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;


namespace BackgroundProcessor
  {
  public class IniFile
    {

    #region "Form Declarations"

    // Modifier used to enable suppress used/unused warnings
    #pragma warning disable 219, 414

    public const string ClassName = "IniFile";

    #pragma warning restore 219, 414

    #endregion

    #region "Declarations"

    /// <summary>
    /// Passed unchanged as the file argument of every API call and set only by the constructor, so
    /// one instance always targets one file.
    /// </summary>
    public string path;
    /// <summary>
    /// This attribute binds to the WritePrivateProfileString declaration below, because the region
    /// directive and the comment in between do not separate an attribute from its member.
    /// </summary>
    [DllImport("kernel32")]

    #endregion

    //These are the declarations for the INI file functions that will be used with this example.
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    #region "Methods"

    public IniFile(string INIPath)
      {

      //Initialize INI class and store file location for all INI based methods
      path = INIPath;

      }

    public void Write(string Section, string Key, string Value)
      {

      //Store string value
      WritePrivateProfileString(Section, Key, Value, path);

      }

    public void Write(string Section, string Key, long Value)
      {

      WritePrivateProfileString(Section, Key, Value.ToString(), path);

      }

    public void Write(string Section, string Key, int Value)
      {

      WritePrivateProfileString(Section, Key, Value.ToString(), path);

      }

    public void Write(string Section, string Key, float Value)
      {

      // Float and decimal text follows the current culture's decimal separator, and ReadDecimal
      // also parses with the current culture, so a file written under one culture may not read
      // back under another.
      WritePrivateProfileString(Section, Key, Value.ToString(), path);

      }

    public void Write(string Section, string Key, decimal Value)
      {

      WritePrivateProfileString(Section, Key, Value.ToString(), path);

      }

    public void Write(string Section, string Key, bool Value)
      {

      //Prepare value for storage
      if (Value)
        {
        // Stored as 1 or 0 rather than True or False, which ReadBool reads back through its
        // numeric test.
        WritePrivateProfileString(Section, Key, "1", path);
        }
      else
        {
        WritePrivateProfileString(Section, Key, "0", path);
        }

      }

    /// <summary>
    /// Stored as the number from clsCommon.DateToTicks, the form that ReadDate's numeric branch
    /// turns back through TicksToDate.
    /// </summary>
    public void Write(string Section, string Key, DateTime Value)
      {

      //Prepare value for storage
      WritePrivateProfileString(Section, Key, clsCommon.DateToTicks(Value).ToString(), path);

      }

    public string Read(string Section, string Key)
      {

      //Return value as a string value
      StringBuilder strReturn = new StringBuilder(255);
      // An absent key or section yields the empty default text. The 255-character buffer caps the
      // text, and the returned length is not used, so longer values come back cut short.
      int InfoLength = GetPrivateProfileString(Section, Key, "", strReturn, 255, path);

      return strReturn.ToString();

      }

    public string ReadString(string Section, string Key)
      {

      //Return value as a string value
      return Read(Section, Key);

      }

    public long ReadLong(string Section, string Key)
      {

      //Return value as Long value
      string strValue = Read(Section, Key);
      // Non-numeric or empty text, including a missing key, gives 0, so a stored 0 and an absent
      // entry can't be told apart.
      if (clsCommon.IsNumeric(strValue))
        {
        return Convert.ToInt64(strValue);
        }
      else
        return 0;

      }

    public int ReadInt(string Section, string Key)
      {

      //Return value as Integer value
      string strValue = Read(Section, Key);
      if (clsCommon.IsNumeric(strValue))
        {
        return Convert.ToInt32(strValue);
        }
      else
        return 0;

      }

    public long ReadInt64(string Section, string Key)
      {

      //Return value as Long value
      string strValue = Read(Section, Key);
      if (clsCommon.IsNumeric(strValue))
        {
        return Convert.ToInt64(strValue);
        }
      else
        return 0;

      }

    public decimal ReadDecimal(string Section, string Key)
      {

      //Return value as Decimal value
      string strValue = Read(Section, Key);
      if (clsCommon.IsNumeric(strValue))
        {
        return Convert.ToDecimal(strValue);
        }
      else
        return 0;

      }

    public byte ReadByte(string Section, string Key)
      {

      //Return value as Byte value
      string strValue = Read(Section, Key);
      if (clsCommon.IsNumeric(strValue))
        {
        // Numeric text outside 0 to 255, such as 300, makes Convert.ToByte throw
        // OverflowException, which this method does not catch.
        return Convert.ToByte(strValue);
        }
      else
        return 0;

      }

    public bool ReadBool(string Section, string Key)
      {

      //Return value as Boolean value
      string strValue = Read(Section, Key);
      if (clsCommon.IsNumeric(strValue))
        {
        // Any nonzero number counts as true: 1, 2 or -1 give true and 0 gives false, while text
        // like true fails the numeric test and gives false.
        if (Convert.ToDecimal(strValue) != 0)
          {
          return true;
          }
        else
          {
          return false;
          }
        }
      else
        return false;

      }

    public DateTime ReadDate(string Section, string Key)
      {

      //Return value as DateTime
      string strValue = Read(Section, Key);
      // Date text, as StartLicenseSync writes into the INI with DateTime.ToString, is tried first.
      // A bare number is then taken as the tick count written by Write(DateTime), and anything
      // else, including a missing key, gives DateTime.MinValue.
      if (clsCommon.IsDate(strValue))
        {
        return Convert.ToDateTime(strValue);
        }
      else
        {
        if (clsCommon.IsNumeric(strValue))
          {
          return clsCommon.TicksToDate(clsCommon.StringToInt64(strValue));
          }
        else
          {
          return DateTime.MinValue;
          }
        }

      }

    #endregion

    }

  }
