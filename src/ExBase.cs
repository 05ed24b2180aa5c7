namespace Garlavel
{
  #region Usings

  using System;
  using System.Drawing;
  using System.ComponentModel;
  using System.Text;
  using System.Windows.Forms;
  using System.Data;

  #endregion

  /// <summary>
  /// Classe básica da interface.<br />
  /// TODAS as telas de consulta/cadastro/importação/exportação etc; qeu farão parte do sistema, devem 
  /// necessariamente ser derivadas dessa classe.<br />
  /// Esta classe provê alguns métodos básicos para inicialização dos controles e do host, bem como configuração do banco de dados.
  /// </summary>
  [ToolboxItem(false)]
  public class ExBase : UserControl
  {
    #region Private Fields

    private Control fHostContainer;

    private DbConfig fConfig;

    private HostInfo fHostInfo;

    private DbSeguranca fSeguranca;

    private object fObjectClassEvent;

    /// <summary>
    /// A null value means the Mestre flag has not been read yet. If the column exists but the value
    /// is null or DBNull, the field stays null and the query runs again on the next call.
    /// </summary>
    private bool? fMestre = null;

    #endregion

    #region Constructor

    public ExBase()
    {
    }

    #endregion

    #region Methods

    protected override void OnPaint(PaintEventArgs e)
    {
      e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

      base.OnPaint(e);
    }

    /// <summary>
    /// Método de montagem do host.
    /// </summary>
    /// <param name="hostContainer">Host da tela de consulta aberta.</param>
    public void SetHost(Control hostContainer)
    {
      this.fHostContainer = hostContainer;
      // Config is null until SetHost runs. Each call replaces it with a new DbConfig for the given
      // host.
      this.fConfig = new DbConfig(hostContainer);

      // This runs last, so overrides can already use HostContainer and Config.
      this.OnSetHost();
    }

    /// <summary>
    /// Inicialização da interface gráfica da classe derivada.
    /// </summary>
    public void InitInterface()
    {
      // Exceptions from the override are shown in a message box and are not rethrown.
      try 
      {
        this.OnInitInterface();
      }
      catch (Exception ex)
      {
        StringBuilder s = new StringBuilder();

        s.AppendFormat("Erro ao inicializar a interface [{0}.OnInitInterface]: {1}", this.GetType().Name, ex.ToString());

        MessageBox.Show(s.ToString(), "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    public void Inicializar()
    {
      try
      {
        this.OnInicializar();
      }
      catch (Exception ex)
      {
        StringBuilder s = new StringBuilder();

        s.AppendFormat("Erro ao inicializar o componente [{0}.OnInitInterface]: {1}", this.GetType().Name, ex.ToString());

        MessageBox.Show(s.ToString(), "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Método para inicialização das informações da classe derivada, como posicionamento de checkboxs e outros itens que precisam ser selecionados/ordenados.<br />
    /// Geralmente este método é chamado após a inclusão/exclusão de um registro, para que seja feito um refresh.
    /// </summary>
    protected virtual void OnInicializar()
    {
    }

    /// <summary>
    /// Implementação do evento OnSetHost
    /// </summary>
    protected virtual void OnSetHost()
    { 
    }

    /// <summary>
    /// Inicialização da interface da tela na classe derivada.
    /// </summary>
    protected virtual void OnInitInterface()
    { 
    }

    #endregion
  
    #region Public Properties

    /// <summary>
    /// Host em que a tela está aberta.
    /// </summary>
    public Control HostContainer
    {
      get { return this.fHostContainer; }
    }

    public DbConfig Config
    {
      get { return this.fConfig; }
    }

    /// <summary>
    /// The value goes to Config and also to the host's public "Parametros" property, if the host
    /// has one. Failures when setting the host property are ignored.
    /// </summary>
    public void SetParametros(string parametros)
    {
      if (this.fConfig != null)
      {
        this.fConfig.Parametros = parametros;
      }

      if (this.fHostContainer != null)
      {
        System.Reflection.PropertyInfo pi = this.fHostContainer.GetType().GetProperty("Parametros");
        if (pi != default(System.Reflection.PropertyInfo))
        {
          try
          {
            pi.SetValue(this.fHostContainer, parametros, null);
          }
          catch (Exception)
          { 
          }
        }
      }
    }

    public string GetParametros()
    {
      // SetHost must have been called first, because Config is read without a null check. A
      // non-null value from the host's "Parametros" property overrides this one.
      string result = fConfig.Parametros;

      if (this.fHostContainer != null)
      {
        System.Reflection.PropertyInfo pi = this.fHostContainer.GetType().GetProperty("Parametros");
        if (pi != default(System.Reflection.PropertyInfo))
        {
          try
          {
            var parametros = pi.GetValue(this.fHostContainer, null);
            if (parametros != null)
            {
              result = parametros.ToString();
            }
          }
          catch (Exception)
          {
          }
        }
      }

      return result;
    }

    protected HostInfo HostInfo
    {
      get
      {
        // The object is built once and cached. If this is read before SetHost, it is built with a
        // null host and stays that way.
        if (this.fHostInfo == null)
        {
          this.fHostInfo = new HostInfo(this.fHostContainer);
        }
        return this.fHostInfo;
      }
    }

    /// <summary>
    /// Operação para retorno da permissão a uma determinada operação para o usuário.
    /// </summary>
    /// <param name="codigo">Código de operação que deseja obter.</param>
    /// <param name="escrita">Obtém o código de permissão para gravação.</param>
    /// <param name="funcionario">Código do funcionário.</param>
    /// <returns>Valor que representa a permissão para ser usado/manipulado.</returns>
    public bool PermissoesV6(int codigo, int funcionario, bool escrita = false, bool defaultValue = false, bool ignoraMestre = false)
    {
      // Only reads can skip DbSeguranca. Write checks always go to it.
      if (!escrita)
      {
        // A funcionario value of -1 always grants read permission.
        if (funcionario == -1)
        {
          return true;
        }

        if (!ignoraMestre)
        {
          if (!fMestre.HasValue)
          {
            using (var db = new DbSql(this.Config))
            {
              if (db.CampoExiste("Tabela_Fun", "Mestre"))
              {
                // The query needs a current IdUsuario and is run once per instance, unless the
                // result was null.
                object mestre = db.ExecuteScalar("SELECT Mestre FROM Tabela_Fun WHERE Codigo = " + this.Config.IdUsuario.ToString());
                if (mestre != null && mestre != DBNull.Value)
                {
                  fMestre = Convert.ToBoolean(mestre);
                }
              }
              else
              {
                fMestre = false;
              }
            }
          }

          // The master shortcut applies only to the current user's own checks, for codes from
          // 1010000 to 9030500 inclusive. For example, 9030500 is granted here, while 9030501
          // falls through to DbSeguranca.
          if (fMestre.GetValueOrDefault() && funcionario == this.Config.IdUsuario && codigo >= 1010000 && codigo <= 9030500)
          {
            return true;
          }
        }
      }
      
      // The instance is created on first use and shared with OrdenacoesV6.
      if (fSeguranca == null)
      {
        fSeguranca = new DbSeguranca(Config);
      }

      // ignoraMestre is not forwarded. It only controls the shortcut above.
      return fSeguranca.PermissoesV6(codigo, funcionario, escrita, defaultValue);
    }

    public int OrdenacoesV6(int codigo, int funcionario, bool escrita = false, int defaultValue = 0)
    {
      if (fSeguranca == null)
      {
        fSeguranca = new DbSeguranca(Config);
      }

      return fSeguranca.Ordenacao(codigo, funcionario, escrita, defaultValue);
    }

    public void OnEvento(string parametro)
    {
      // The host's ObjectClassEvent is looked up only while the cached value is null. If the
      // lookup yields null, it is retried on the next call.
      if (this.fObjectClassEvent == null && this.fHostContainer != null)
      {
        System.Reflection.PropertyInfo pi = this.fHostContainer.GetType().GetProperty("ObjectClassEvent");
        if (pi != default(System.Reflection.PropertyInfo))
        {
          try
          {
            this.fObjectClassEvent = pi.GetValue(this.fHostContainer, null);
          }
          catch (Exception)
          {
            this.fObjectClassEvent = null;
          }
        }
      }

      if (this.fObjectClassEvent != null)
      {
        try
        {
          // This is a late-bound call to DotNetRaiseEvent with a single string argument. Any
          // failure is swallowed, so the notification is silently lost.
          this.fObjectClassEvent.GetType().InvokeMember("DotNetRaiseEvent", System.Reflection.BindingFlags.InvokeMethod, null, this.fObjectClassEvent, new object[] { parametro });
        }
        catch (Exception)
        {
        }
      }
    }

    #endregion
  }
}
