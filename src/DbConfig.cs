namespace Garlavel
{
  #region Usings

  using System.Windows.Forms;

  #endregion

  /// <summary>
  /// Configuração da base de dados e do usuário, lida das propriedades de mesmo nome do host que carregou a tela.
  /// </summary>
  public class DbConfig
  {
    #region Constructor

    public DbConfig(Control hostContainer)
    {
      this.IdUsuario = HostInfo.Ler(hostContainer, "IdUsuario", 0);
      this.IdUnidade = HostInfo.Ler(hostContainer, "IdUnidade", 0);
      this.DbArquivo = HostInfo.Ler(hostContainer, "DbArquivo", string.Empty);
      this.DbTipo = HostInfo.Ler(hostContainer, "DbTipo", (int)Tipos.Access);
      this.DbServidor = HostInfo.Ler(hostContainer, "DbServidor", string.Empty);
      this.DbDatabase = HostInfo.Ler(hostContainer, "DbDatabase", string.Empty);
      this.DbUsuario = HostInfo.Ler(hostContainer, "DbUsuario", string.Empty);
      this.DbSenha = HostInfo.Ler(hostContainer, "DbSenha", string.Empty);
      this.Parametros = HostInfo.Ler(hostContainer, "Parametros", string.Empty);
      this.Caption = HostInfo.Ler(hostContainer, "Caption", string.Empty);
    }

    #endregion

    #region Public Properties

    public int IdUsuario { get; set; }

    public int IdUnidade { get; set; }

    public string DbArquivo { get; set; }

    /// <summary>
    /// Tipo da base de dados: valor de <see cref="Tipos"/>.
    /// </summary>
    public int DbTipo { get; set; }

    public string DbServidor { get; set; }

    public string DbDatabase { get; set; }

    public string DbUsuario { get; set; }

    public string DbSenha { get; set; }

    public string Parametros { get; set; }

    public string Caption { get; set; }

    #endregion
  }
}
