namespace Garlavel.Garlavel_Util
{
  #region Usings

  using System.Drawing;
  using System.Windows.Forms;

  #endregion

  /// <summary>
  /// Padronização da aparência dos formulários.
  /// </summary>
  public static class UtilFormulario
  {
    #region Methods

    /// <summary>
    /// Aplica a fonte ao controle e, a menos que ignorarFilhos, a cada controle filho.
    /// </summary>
    public static void PadronizarControles(Control control, string fonte, float tamanho, FontStyle estilo, bool ignorarFilhos)
    {
      control.Font = new Font(fonte, tamanho, estilo);

      if (!ignorarFilhos)
      {
        foreach (Control filho in control.Controls)
        {
          PadronizarControles(filho, fonte, tamanho, estilo, false);
        }
      }
    }

    #endregion
  }
}
