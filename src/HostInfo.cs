namespace Garlavel
{
  #region Usings

  using System;
  using System.Reflection;
  using System.Windows.Forms;

  #endregion

  /// <summary>
  /// Informações do programa Garlavel (host) em que a tela está aberta.<br />
  /// Os valores são lidos das propriedades de mesmo nome do host.
  /// </summary>
  public class HostInfo
  {
    #region Constructor

    public HostInfo(Control hostContainer)
    {
      this.HostContainer = hostContainer;
      this.DbArquivo = Ler(hostContainer, "DbArquivo", string.Empty);
      this.IDUnidade = Ler(hostContainer, "IDUnidade", 0);
      this.IDUsuario = Ler(hostContainer, "IDUsuario", 0);
      this.LicNome = Ler(hostContainer, "LicNome", string.Empty);
      this.LicNomeFilial = Ler(hostContainer, "LicNomeFilial", string.Empty);
      this.LicVersao = Ler(hostContainer, "LicVersao", string.Empty);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Lê por reflexão a propriedade do host (sem distinguir maiúsculas, como o host COM), retornando o valor padrão quando não há host ou propriedade.
    /// </summary>
    internal static T Ler<T>(Control hostContainer, string propriedade, T padrao)
    {
      if (hostContainer == null)
      {
        return padrao;
      }

      PropertyInfo pi = hostContainer.GetType().GetProperty(propriedade, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
      if (pi == default(PropertyInfo))
      {
        return padrao;
      }

      try
      {
        object valor = pi.GetValue(hostContainer, null);
        return (valor == null || valor == DBNull.Value) ? padrao : (T)Convert.ChangeType(valor, typeof(T));
      }
      catch (Exception)
      {
        return padrao;
      }
    }

    #endregion

    #region Public Properties

    public Control HostContainer { get; private set; }

    public string DbArquivo { get; private set; }

    public int IDUnidade { get; private set; }

    public int IDUsuario { get; private set; }

    public string LicNome { get; private set; }

    public string LicNomeFilial { get; private set; }

    public string LicVersao { get; private set; }

    #endregion
  }
}
