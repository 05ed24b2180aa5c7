/*
 * Defines a base for query screens that adds a command-bar menu and a string-command protocol to
 * ExBase. OnMenu builds the menu and routes every button click through fMenu_Execute. The
 * favorites and start buttons are toggled here and reported through their events, and all other
 * buttons go to OnMenuExecute. Executar parses "KEY:=value" strings to set ID, set the two
 * toggles, or hand the string to OnExecutar. The OnAjustar and OnFechar helpers raise their .NET
 * event first and then send a pipe-delimited text to the host through ExBase.OnEvento.
 */
namespace Garlavel
{
  #region Usings

  using System;
  using System.ComponentModel;
  using AxXtremeCommandBars;
  using XtremeCommandBars;
  #endregion

  [ToolboxItem(false)]
  public class ExConsulta : ExBase
  {
    #region Delegates

    public delegate void FavoritosCheckedHandler(int ID, bool Checked);
    public delegate void StartCheckedHandler(int ID, bool Checked);   
    public delegate void AjustarTelaConsulta(int width, int height);
    public delegate void AjustarCaption(string caption);
    
    public delegate void FecharEventHandler();

    #endregion

    #region Constantes

    private const string STRING_TRUE = "TRUE";

    private const string STRING_FALSE = "FALSE";

    /// <summary>
    /// Prefixes are matched with case-sensitive StartsWith at the start of the string passed to
    /// Executar, and the value is whatever follows the first ":=".
    /// </summary>
    private const string STRING_ID = "ID:=";

    private const string STRING_FAVORITOS = "FAVORITOS:=";

    private const string STRING_START = "START:=";

    /// <summary>
    /// Menu control IDs for the two toggle buttons. fMenu_Execute intercepts these IDs, and
    /// InicializarFavoritos and InicializarStart create the buttons under them.
    /// </summary>
    private const int ID_RIBBON_FAVORITOS = 503;

    private const int ID_RIBBON_START = 508;

    protected const string STRING_SETFOCUS = "SETFOCUS";

    protected const string STRING_ACTIVATE = "ACTIVATE";

    #endregion

    #region Eventos

    public event FavoritosCheckedHandler FavoritosChecked;

    public event StartCheckedHandler StartChecked;
    
    public event AjustarTelaConsulta Form_AjustarTelaConsulta;

    public event AjustarCaption Form_AjustarCaption;
    
    public event FecharEventHandler FecharEvent;

    #endregion

    #region Private Fields

    private AxCommandBars fCommandBars;

    private MenuInfo fMenu;

    #endregion

    #region Constructor

    public ExConsulta() 
    {
    }

    #endregion

    #region Métodos
    protected MenuInfo Menu
    {
      get { return this.fMenu; }
    }

    /// <summary>
    /// Monta o menu da interface.<br />
    /// Geralmente este método deve ser chamado no evento ExConsulta.OnSetHost.
    /// </summary>
    /// <param name="commandBars"></param>
    /// <param name="icons"></param>
    protected void OnMenu(AxCommandBars commandBars, ImageManagerIcons icons)
    {
      // Menu stays null until this runs, so FAVORITOS and START commands sent to Executar before
      // OnMenu have no effect.
      this.fCommandBars = commandBars;
      this.fMenu = new MenuInfo(commandBars, icons, true, XTPBarPosition.xtpBarTop, true);
      this.fMenu.Execute += new EventHandler<MenuInfoEventArgs>(fMenu_Execute);
    }

    private void fMenu_Execute(object sender, MenuInfoEventArgs e)
    {
      if (e.IconeID == ID_RIBBON_FAVORITOS)
      {
        // Inverts the current check state, and the handler then receives the new state. For
        // example, an unchecked button becomes checked and the handler gets (503, true).
        Menu.FindControl(e.IconeID).Checked = !Menu.FindControl(e.IconeID).Checked;

        if (this.FavoritosChecked != null)
        {
          this.FavoritosChecked(e.IconeID, Menu.FindControl(e.IconeID).Checked);
        }
      }
      else if (e.IconeID == ID_RIBBON_START)
      {
        Menu.FindControl(e.IconeID).Checked = !Menu.FindControl(e.IconeID).Checked;

        if (this.StartChecked != null)
        {
          this.StartChecked(e.IconeID, Menu.FindControl(e.IconeID).Checked);
        }
      }
      else
      {
        // Any button whose ID is neither 503 nor 508 reaches derived classes only through this
        // call.
        this.OnMenuExecute(sender, e);
      }
    }

    /// <summary>
    /// Menu foi executado.<br />
    /// Classes derivadas devem derivar esse método para tratar o evento ao executar o botão da interface.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected virtual void OnMenuExecute(object sender, MenuInfoEventArgs e)
    {
    }

    protected virtual void OnExecutar(string parametros)
    {
    }

    public int ID
    {
      get;
      set;
    }

    public void Executar(string parametros)
    {
      // Null or empty input is ignored entirely, and OnExecutar is not called.
      if (!String.IsNullOrEmpty(parametros))
      {
        if (parametros.StartsWith(ExConsulta.STRING_ID))
        {
          // "ID:=42" splits into ["ID", "42"] and sets ID to 42. "ID:=abc" throws inside ToInt32,
          // the exception is swallowed, and ID keeps its previous value.
          string[] values = parametros.Split(new string[] { ":=" }, StringSplitOptions.None);

          if (values.Length > 1)
          {
            try
            {
              ID = System.Convert.ToInt32(values[1]);
            }
            catch (Exception)
            { 
            }
          }
        }
        else if (parametros.StartsWith(STRING_FAVORITOS))
        {
          string[] values = parametros.Split(new string[] { ":=" }, StringSplitOptions.None);

          if (values.Length > 1)
          {
            // The value is upper-cased before comparing, so "true" or "True" checks the button.
            // Any other text, including an empty value, unchecks it.
            this.InicializarFavoritos(values[1].ToUpper() == STRING_TRUE);
          }
        }
        else if (parametros.StartsWith(STRING_START))
        {
          string[] values = parametros.Split(new string[] { ":=" }, StringSplitOptions.None);

          if (values.Length > 1)
          {
            this.InicializarStart(values[1].ToUpper() == STRING_TRUE);
          }
        }
        else
        {
          // Strings with none of the three prefixes are passed unchanged to derived classes.
          OnExecutar(parametros);
        }
      }
    }

    private void InicializarFavoritos(bool status)
    {
      if (this.Menu != null)
      {
        // The button is added only on the first call, and every later call only sets Checked.
        if (this.Menu.FindControl(ID_RIBBON_FAVORITOS) == null)
        {
          this.Menu.AdicionarControle(ID_RIBBON_FAVORITOS, string.Empty, "Adicionar/Remover dos favoritos", true, false, true); 
          var item = this.Menu.FindControl(ID_RIBBON_FAVORITOS);
          if (item != null)
          {
            item.TooltipText = "Controle dos favoritos";
            item.Style = XTPButtonStyle.xtpButtonIcon;
            item.Flags = XTPControlFlags.xtpFlagRightAlign;
          }
        }
        var control = this.Menu.FindControl(ID_RIBBON_FAVORITOS);
        if (control != null)
        {
          control.Checked = status;
        }
      }
    }

    private void InicializarStart(bool status)
    {
      if (this.Menu != null)
      {
        // This follows the same create-once-then-set-Checked steps as InicializarFavoritos, with
        // the start-up button ID.
        if (this.Menu.FindControl(ID_RIBBON_START) == null)
        {
          this.Menu.AdicionarControle(ID_RIBBON_START, string.Empty, "Adicionar/Remover para abrir ao iniciar o programa", true, false, true); 
          var item = this.Menu.FindControl(ID_RIBBON_START);
          if (item != null)
          {
            item.TooltipText = "Abrir ao iniciar o programa";
            item.Style = XTPButtonStyle.xtpButtonIcon;
            item.Flags = XTPControlFlags.xtpFlagRightAlign;
          }
        }
        var control = this.Menu.FindControl(ID_RIBBON_START);
        if (control != null)
        {
          control.Checked = status;
        }
      }
    }

    protected void OnAjustarTelaConsulta(int width, int height)
    {
      if (this.Form_AjustarTelaConsulta != null)
      {
        this.Form_AjustarTelaConsulta(width, height);
      }

      // The host receives text such as "Form_AjustarTelaConsulta|800|600" for width 800 and height
      // 600. It is sent even when no .NET handler is attached.
      this.OnEvento(string.Format("Form_AjustarTelaConsulta|{0}|{1}", width, height));
    }

    protected void OnAjustarCaption(string caption)
    {
      if (this.Config != null)
      {
        // The caption is stored on Config before any listener is notified, so handlers already see
        // the new value there.
        this.Config.Caption = caption;
      }

      if (this.Form_AjustarCaption != null)
      {
        this.Form_AjustarCaption(caption);
      }

      this.OnEvento(string.Format("Form_AjustarCaption|{0}", caption));
    }

    protected void OnFechar()
    {
      if (this.FecharEvent != null)
      {
        this.FecharEvent();
      }

      // The host is notified with the fixed text "FecharEvent" after the .NET handlers have run.
      this.OnEvento("FecharEvent");
    }

    #endregion
  }
}
