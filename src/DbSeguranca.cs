namespace Garlavel
{
  #region Usings

  using System;

  #endregion

  /// <summary>
  /// Permissões (Tabela_Habilita) e ordenações (Tabela_Ordenacao) gravadas por código de operação e funcionário.
  /// </summary>
  public class DbSeguranca
  {
    #region Private Fields

    private DbConfig fConfig;

    #endregion

    #region Constructor

    public DbSeguranca() : this(null)
    {
    }

    /// <param name="config">Base de dados; null usa a base padrão.</param>
    public DbSeguranca(DbConfig config)
    {
      this.fConfig = config;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Permissão do funcionário para a operação; com escrita, grava defaultValue como a permissão.
    /// </summary>
    /// <returns>A permissão gravada, ou defaultValue quando não há registro.</returns>
    public bool PermissoesV6(int codigo, int funcionario, bool escrita, bool defaultValue)
    {
      using (var db = new DbSql(this.fConfig))
      {
        object valor = this.LerGravar(db, "Tabela_Habilita", "Habilitado", codigo, funcionario, escrita, db.Con_Boolean(defaultValue));
        return (valor == null || valor == DBNull.Value) ? defaultValue : Convert.ToBoolean(valor);
      }
    }

    /// <summary>
    /// Ordenação gravada pelo funcionário para o código; com escrita, grava defaultValue.
    /// </summary>
    /// <returns>A ordenação gravada, ou defaultValue quando não há registro.</returns>
    public int Ordenacao(int codigo, int funcionario, bool escrita, int defaultValue)
    {
      using (var db = new DbSql(this.fConfig))
      {
        object valor = this.LerGravar(db, "Tabela_Ordenacao", "Valor", codigo, funcionario, escrita, db.Con_Valor(defaultValue));
        return (valor == null || valor == DBNull.Value) ? defaultValue : Convert.ToInt32(valor);
      }
    }

    /// <summary>
    /// Com escrita, grava o valor (já no dialeto da base) e não lê; sem escrita, lê o valor gravado.
    /// </summary>
    private object LerGravar(DbSql db, string tabela, string campo, int codigo, int funcionario, bool escrita, string valorSql)
    {
      string filtro = String.Format(" WHERE Codigo = {0} AND Funcionario = {1}", codigo, funcionario);

      if (!escrita)
      {
        return db.ExecuteScalar(String.Format("SELECT {0} FROM {1}{2}", campo, tabela, filtro));
      }

      if (db.ExecuteNonQuery(String.Format("UPDATE {0} SET {1} = {2}{3}", tabela, campo, valorSql, filtro)) <= 0)
      {
        db.ExecuteNonQuery(String.Format("INSERT INTO {0} (Codigo, Funcionario, {1}) VALUES ({2}, {3}, {4})", tabela, campo, codigo, funcionario, valorSql));
      }

      return null;
    }

    #endregion
  }
}
