/*
 * Lists the business units in a read-only grid and offers export and print buttons. OnSetHost
 * places the grid and command bar and hands the bar to OnMenu, OnInitInterface adds the two
 * buttons, OnInicializar loads the rows and OnMenuExecute dispatches the clicks.
 */
namespace Garlavel.Exemplo
{
  #region Usings

  using System.Windows.Forms;
  using AxXtremeCommandBars;

  #endregion

  /// <summary>
  /// Tela de consulta das unidades de negócio, com os comandos de exportar e imprimir a grid.
  /// </summary>
  internal class TelaUnidades : ExConsulta
  {
    #region Constantes

    /// <summary>
    /// Serves as both the button id and the icon id, and is matched against
    /// MenuInfoEventArgs.IconeID in OnMenuExecute.
    /// </summary>
    private const int ID_EXPORTAR = 101;

    private const int ID_IMPRIMIR = 102;

    #endregion

    #region Private Fields

    private AxCommandBars fCommandBars = new AxCommandBars();

    private DataGridView fGrid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };

    #endregion

    #region Métodos

    protected override void OnSetHost()
    {
      Controls.Add(fGrid);
      Controls.Add(fCommandBars);
      OnMenu(fCommandBars, Repositorio.Current.Icons);
    }

    protected override void OnInitInterface()
    {
      Menu.AdicionarControle(ID_EXPORTAR, "Exportar", "Exportar a grid para Excel ou Html", true, false, false);
      Menu.AdicionarControle(ID_IMPRIMIR, "Imprimir", "Imprimir a grid", true, false, false);
    }

    protected override void OnInicializar()
    {
      // The connection lives only for this query; the grid keeps the filled result.
      using (var db = new DbSql(Config))
      {
        fGrid.DataSource = db.Fill("SELECT CODIGO, DESCRICAO FROM TABELA_UNIDADE_NEGOCIO ORDER BY CODIGO");
      }
    }

    protected override void OnMenuExecute(object sender, MenuInfoEventArgs e)
    {
      if (e.IconeID == ID_EXPORTAR)
      {
        new FormExportarExcelHml(HostInfo).Exportar("Unidades", "Unidades", fGrid);
      }
      else if (e.IconeID == ID_IMPRIMIR)
      {
        new GridImprimir(HostInfo, fGrid).Imprimir("Unidades de negócio", HostInfo.LicNomeFilial, string.Empty, HostInfo.LicVersao);
      }
    }

    #endregion
  }
}
