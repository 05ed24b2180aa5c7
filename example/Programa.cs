/*
 * Sets up a throwaway environment for one screen. It starts ServidorTds on a database file in the
 * temp folder and runs the CREATE statements of Garlavel.sql and a few seed rows through DbSql. It
 * then docks a TelaUnidades in a HostExemplo form and runs the message loop until the form closes.
 * DbConfig and HostInfo read HostExemplo's properties by name through reflection, so the host is
 * filled in before the first DbConfig is built.
 */
namespace Garlavel.Exemplo
{
  #region Usings

  using System;
  using System.IO;
  using System.Windows.Forms;
  using Garlavel.Stubs.SqlServer;

  #endregion

  /// <summary>
  /// Faz o papel do programa Garlavel (host): sobe o SQL Server substituto com o esquema e algumas unidades,
  /// abre uma tela de consulta e a inicializa como o host faz.
  /// </summary>
  internal static class Programa
  {
    [STAThread]
    private static void Main(string[] args)
    {
      string pasta = Path.Combine(Path.GetTempPath(), "GarlavelExemplo");
      Directory.CreateDirectory(pasta);
      // File.Delete does not throw for a missing file but needs the folder, hence CreateDirectory
      // first; each run starts from an empty database.
      File.Delete(Path.Combine(pasta, "garlavel.db"));

      using (var servidor = new ServidorTds(Path.Combine(pasta, "garlavel.db"), 0))
      {
        servidor.Iniciar();

        // "host,port" is how SQL Server connection strings name a port; Porta is read only after
        // Iniciar.
        var host = new HostExemplo
        {
          DbServidor = "127.0.0.1," + servidor.Porta,
          DbArquivo = Path.Combine(pasta, "Garlavel.mdb")
        };
        CriarBase(new DbConfig(host));

        var tela = new TelaUnidades { Dock = DockStyle.Fill };
        host.Controls.Add(tela);
        tela.SetHost(host);
        tela.InitInterface();
        tela.Inicializar();
        tela.Executar(args.Length > 0 ? args[0] : "FAVORITOS:=TRUE");

        Application.Run(host);
      }
    }

    private static void CriarBase(DbConfig config)
    {
      string esquema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Garlavel.sql"));
      using (var db = new DbSql(config))
      {
        // A piece without the case-sensitive text CREATE, such as the empty one after the last
        // ';', is skipped.
        foreach (string comando in esquema.Split(';'))
        {
          if (comando.Contains("CREATE"))
          {
            db.ExecuteNonQuery(comando);
          }
        }
        db.ExecuteNonQuery("INSERT INTO Tabela_Config (Versao, Minha_UN, DescricaoAplicacao) VALUES ('12.0', 1, 'Exemplo')");
        db.ExecuteNonQuery("INSERT INTO Tabela_Fun (Codigo, Mestre) VALUES (1, 1)");
        string[] unidades = { "Matriz", "Filial Centro", "Filial Norte" };
        for (int i = 0; i < unidades.Length; i++)
        {
          db.ExecuteNonQuery(String.Format("INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO, DESCRICAO) VALUES ({0}, '{1}')", i + 1, unidades[i]));
        }
      }
    }
  }

  /// <summary>
  /// O contêiner do host, com as propriedades que DbConfig e HostInfo leem.
  /// </summary>
  internal class HostExemplo : Form
  {
    public HostExemplo()
    {
      Text = "Garlavel - Exemplo";
      Width = 720;
      Height = 420;
    }

    public int IdUsuario { get; set; } = 1;

    /// <summary>
    /// HostInfo asks for "IDUnidade"; the case-insensitive lookup in HostInfo.Ler still finds this
    /// property.
    /// </summary>
    public int IdUnidade { get; set; } = 1;

    public string DbArquivo { get; set; }

    public int DbTipo { get; set; } = (int)Tipos.SQLServer;

    public string DbServidor { get; set; }

    public string DbDatabase { get; set; } = "Garlavel";

    public string DbUsuario { get; set; } = "sa";

    public string DbSenha { get; set; } = "exemplo";

    public string Parametros { get; set; }

    public string LicNome { get; set; } = "Loja Exemplo";

    public string LicNomeFilial { get; set; } = "Loja Exemplo - Matriz";

    public string LicVersao { get; set; } = "12.0";
  }
}
