namespace Garlavel
{
  using XtremeCommandBars;

  /// <summary>
  /// Recursos compartilhados pelas telas.
  /// </summary>
  public class Repositorio
  {
    private static readonly Repositorio fCurrent = new Repositorio();

    private readonly ImageManagerIcons fIcons = new ImageManagerIcons();

    private Repositorio()
    {
    }

    public static Repositorio Current
    {
      get { return fCurrent; }
    }

    /// <summary>
    /// Os ícones das barras e listas, pelo id. É também um XtremeSuiteControls.ImageManagerIcons.
    /// Sem a arte, cada ícone é um quadrado em branco.
    /// </summary>
    public ImageManagerIcons Icons
    {
      get { return fIcons; }
    }
  }
}
