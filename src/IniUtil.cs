/*
 * Reads and writes INI settings through the Win32 private profile functions, using a fixed file in
 * a Temp folder at the root of the drive that holds the system temp path. The typed Write
 * overloads convert their value to text and pass it to WriteProfile. All reads go through
 * ReadString, and Read<T> converts the text with Convert.ChangeType, falling back to a default.
 * The static Atual property holds a shared instance that callers assign.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Garlavel
{
  public class IniUtil
  {
    #region Dll's do Windows
    [DllImport("kernel32.dll")]
    private static extern int WritePrivateProfileString(string applicationName, string keyName, string StrValue, string FileName);

    [DllImport("kernel32.dll")]
    private static extern int GetPrivateProfileString(string applicationName, string keyName, string DefaultValue, StringBuilder returnString, int nSize, string fileName);
    #endregion

    private static IniUtil fAtual = null;

    public static IniUtil Atual
    {
      get { return fAtual; }
      set { fAtual = value; }
    }

    string fBaseName;

    public IniUtil() : this("Garlavel.ini") { }

    public IniUtil(string baseName)
    {
      fBaseName = baseName;
    }

    private string getArquivo()
    {
      // For a temp path on drive C:, this yields C:\Temp, so the default file is
      // C:\Temp\Garlavel.ini.
      string t = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "Temp");
      string arquivo = Path.Combine(t, fBaseName);
      return arquivo;
    }

    #region Escrevem no arquivo
    public void WriteProfile(string applicationName, string keyName, string value)
    {
      string arquivo = getArquivo();
      WritePrivateProfileString(applicationName, keyName, value, arquivo);
    }  

    public string ReadString(string applicationName, string keyName, string defaultValue)
    {
      string arquivo = getArquivo();
      StringBuilder temp = new StringBuilder(255);
      // The buffer holds 255 characters, and the return value is the number of characters copied.
      // Zero means the key is missing or its value is empty, and either case returns defaultValue.
      int i = GetPrivateProfileString(applicationName, keyName, defaultValue, temp, 255, arquivo);

      if (i == 0)
        return defaultValue;

      // Cut to the returned length so only the copied characters are kept.
      return temp.ToString().Substring(0, i);
    }

    public void WriteProfile(string applicationName, string keyName, DateTime value)
    {
      // Dates are stored as day/month/year text.
      WriteProfile(applicationName, keyName, value.ToString("dd/MM/yyyy"));
    }

    public void Write(string applicationName, string keyName, decimal value)
    {
      WriteProfile(applicationName, keyName, value.ToString());
    }

    public void Write(string applicationName, string keyName, int value)
    {
      WriteProfile(applicationName, keyName, value.ToString());
    }

    public void Write(string applicationName, string keyName, bool value)
    {
      WriteProfile(applicationName, keyName, value.ToString());
    }

    public void Write(string applicationName, string keyName, string value)
    {
      WriteProfile(applicationName, keyName, value);
    }

    public bool ReadSinNao(string applicationName, string keyName)
    {
      string v = ReadString(applicationName, keyName, "NAO");
      // True only for "sim" or "true", in any letter case and with surrounding spaces ignored; a
      // missing key reads as "NAO" and gives false.
      return ((string.Compare(v.Trim(), "sim", true) == 0) || (string.Compare(v.Trim(), "true", true) == 0));
    }

    public void WriteSinNao(string applicationName, string keyName, bool value)
    {
      string v = value ? "SIM" : "NAO";
      WriteProfile(applicationName, keyName, v);
    }

    public string ReadString(string applicationName, string keyName)
    {
      return ReadString(applicationName, keyName, string.Empty);
    }

    // Método genérico para le os valores
    public T Read<T>(string applicationName, string keyName, T defaultValue)
    {
      // Empty text is treated as null: a non-nullable T then keeps defaultValue, and for a
      // nullable T any conversion exception is swallowed, which also returns defaultValue.
      string vo = ReadString(applicationName, keyName, "");
      if (String.IsNullOrEmpty(vo))
        vo = null;
      T v = defaultValue;
      try
      {
        Type gtype = typeof(T);
        Type ntype = Nullable.GetUnderlyingType(gtype);
        if (ntype != null)
        {
          var t = Convert.ChangeType(vo, ntype);
          if (t != null)
          {
            v = (T)t;
          }
        }
        else if (vo != null)
          v = (T)Convert.ChangeType(vo, gtype);
      }
      catch (Exception) { }
      return v;
    }

    public T Read<T>(string applicationName, string keyName)
    {
      return Read<T>(applicationName, keyName, default(T));
    }
    #endregion

    /// <summary>
    /// Me retorna codigo do ultimo usuario armazenado no arquivo temporario
    /// </summary>
    public int BuscarUltimoUsuario()
    {
      StringBuilder temp = new StringBuilder(11);
      // Reads at most 10 characters and defaults to "-1". A stored value that is not numeric makes
      // TryParse set cod to 0.
      GetPrivateProfileString("Operação", "Usuario", "-1", temp, 11, getArquivo());
      int cod = -1;
      int.TryParse(temp.ToString(), out cod);

      return cod;
    }
  }
}
