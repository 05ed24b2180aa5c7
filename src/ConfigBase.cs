namespace Garlavel
{
  #region Usings

  using System;
  using System.Data;
  using System.Windows.Forms;

  #endregion

  /// <summary>
  /// Static holder for the settings row. Registrar must run first; until it has loaded a row, every
  /// string property returns its default.
  /// </summary>
  public class ConfigBase
  {
    #region Private Fields

    private static DbConfig fConfigObject;

    private static System.Data.DataTable fTable;

    private static System.Data.DataRow fRow;

    private static bool fUsaUN;

    #endregion

    #region Construtor

    static ConfigBase() 
    {
    }

    private ConfigBase()
    { 
    }

    #endregion

    #region Methods
    
    /// <summary>
    /// Registra as configurações no banco de dados.
    /// </summary>
    /// <param name="configObject">Instância que representa a conexão da base de dados em que se está trabalhando.</param>
    public static void Registrar(DbConfig configObject)
    { 
      fConfigObject = configObject;

      using (var db = new DbSql(configObject))
      {
        fTable = db.Fill("SELECT * FROM Tabela_Config");

        if (fTable != null && fTable.Rows.Count > 0)
        {
          // Only the first row of Tabela_Config is used. If the query returns null or no rows,
          // fRow is not assigned here.
          fRow = fTable.Rows[0];
        }
      }

      // This runs after the DbSql block has been disposed and is evaluated once per Registrar
      // call. UsaUN returns this cached value.
      fUsaUN = new DbSeguranca(configObject).PermissoesV6(9025, 0, false, false);
    }

    /// <summary>
    /// Returns padrao when no row is loaded, when the column is missing, or when the value is
    /// DBNull.
    /// </summary>
    private static string GetString(string campo, string padrao)
    {
      if (fRow != null && fTable.Columns.Contains(campo) && fRow[campo] != DBNull.Value)
      { 
        return fRow[campo].ToString();
      }
      else
      {
        return padrao;
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Obtém a descrição da aplicação
    /// </summary>
    public static string DescricaoAplicacao
    {
      get { return GetString("DescricaoAplicacao", "Aplicação"); }
    }

    /// <summary>
    /// Obtém se usa UN.
    /// </summary>
    /// <returns>Verdadeiro se usa UN ou falso caso contrário.</returns>
    public static bool UsaUN
    {
      get { return fUsaUN; }
    }

    public static string EmailUsuario
    {
      get { return GetString("Email_Usuario", string.Empty); }
    }

    public static string EmailHost
    {
      get { return GetString("Email_Host", string.Empty); }
    }

    public static string EmailPort
    {
      get { return GetString("Email_Port", string.Empty); }
    }

    public static string EmailAutentica
    {
      get { return GetString("Email_Autenticacao", string.Empty); }
    }

    public static string EmailSenha
    {
      get { return GetString("Email_Senha", string.Empty); }
    }

    #endregion
  }
}
