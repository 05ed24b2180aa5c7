namespace Garlavel
{
  #region Usings

  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using AxXtremeCommandBars;
  using XtremeCommandBars;

  #endregion

  /// <summary>
  /// O menu da tela: os botões de uma AxCommandBars, achados pelo id do ícone.<br />
  /// O clique num botão levanta <see cref="Execute"/> com o id dele.
  /// </summary>
  public class MenuInfo
  {
    #region Private Fields

    private AxCommandBars fCommandBars;

    private bool fMostrarTexto;

    #endregion

    #region Eventos

    public event EventHandler<MenuInfoEventArgs> Execute;

    #endregion

    #region Constructor

    /// <param name="commandBars">A barra da tela.</param>
    /// <param name="icons">Os ícones dos botões, pelo id.</param>
    /// <param name="mostrarTexto">Os botões mostram o texto ao lado do ícone.</param>
    /// <param name="posicao">Onde fica a barra: no alto do formulário (xtpBarTop), onde a AxCommandBars a põe.</param>
    /// <param name="iconesGrandes">Ícones de 32 pixels em vez de 16.</param>
    public MenuInfo(AxCommandBars commandBars, ImageManagerIcons icons, bool mostrarTexto, XTPBarPosition posicao, bool iconesGrandes)
    {
      this.fCommandBars = commandBars;
      this.fMostrarTexto = mostrarTexto;

      int lado = iconesGrandes ? 32 : 16;
      this.fCommandBars.ImageScalingSize = new Size(lado, lado);
      this.fCommandBars.Icons = icons;
      this.fCommandBars.Execute += new _DCommandBarsEvents_ExecuteEventHandler(fCommandBars_Execute);
    }

    #endregion

    #region Métodos

    /// <summary>
    /// Acrescenta um botão à barra.
    /// </summary>
    /// <param name="id">Id do botão e do seu ícone.</param>
    /// <param name="caption">Texto do botão.</param>
    /// <param name="descricao">Dica do botão.</param>
    /// <param name="habilitado">O botão pode ser clicado.</param>
    /// <param name="marcado">O botão começa marcado.</param>
    /// <param name="alinharDireita">O botão fica no lado direito da barra.</param>
    public void AdicionarControle(int id, string caption, string descricao, bool habilitado, bool marcado, bool alinharDireita)
    {
      CommandBarControl controle = new CommandBarControl(id, caption);
      controle.TooltipText = descricao;
      controle.Style = this.fMostrarTexto ? XTPButtonStyle.xtpButtonIconAndCaption : XTPButtonStyle.xtpButtonIcon;
      controle.Enabled = habilitado;
      controle.Checked = marcado;
      if (alinharDireita)
      {
        controle.Flags = XTPControlFlags.xtpFlagRightAlign;
      }
      this.fCommandBars.Items.Add(controle);
    }

    /// <summary>
    /// O botão do id, ou null.
    /// </summary>
    public CommandBarControl FindControl(int id)
    {
      foreach (ToolStripItem item in this.fCommandBars.Items)
      {
        CommandBarControl controle = item as CommandBarControl;
        if ((controle != null) && (controle.Id == id))
        {
          return controle;
        }
      }
      return null;
    }

    public void SetChecked(int id, bool marcado)
    {
      CommandBarControl controle = this.FindControl(id);
      if (controle != null)
      {
        controle.Checked = marcado;
      }
    }

    public bool GetChecked(int id)
    {
      CommandBarControl controle = this.FindControl(id);
      return (controle != null) && controle.Checked;
    }

    private void fCommandBars_Execute(object sender, _DCommandBarsEvents_ExecuteEvent e)
    {
      if (this.Execute != null)
      {
        this.Execute(this, new MenuInfoEventArgs(e.control.Id));
      }
    }

    #endregion
  }
}
