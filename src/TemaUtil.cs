namespace Garlavel
{
  #region Usings

  using System.Windows.Forms;

  #endregion

  /// <summary>
  /// Tema visual das telas.
  /// </summary>
  public class Tema
  {
  }

  public class TemaOffice2013 : Tema
  {
  }

  /// <summary>
  /// Exibição dos formulários no tema atual.
  /// </summary>
  public static class TemaUtil
  {
    #region Public Properties

    /// <summary>
    /// Tema atual; nenhum quando o host não definiu.
    /// </summary>
    public static Tema Atual { get; set; }

    #endregion

    #region Methods

    public static DialogResult ShowDialog(Form form, IWin32Window owner = null)
    {
      return form.ShowDialog(owner);
    }

    public static void Show(Form form)
    {
      form.Show();
    }

    #endregion
  }
}
