// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine:
// a TDS server on 127.0.0.1 that hands the SQL to SQLite (Mono.Data.Sqlite).
namespace Garlavel.Stubs.SqlServer
{
  #region Usings

  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Net;
  using System.Net.Sockets;
  using System.Threading;

  #endregion

  /// <summary>
  /// Servidor TDS (SQL Server 9.x, TDS 7.4) sobre um arquivo SQLite; uma conexão SQLite por sessão.
  /// </summary>
  public class ServidorTds : IDisposable
  {
    #region Private Fields

    private readonly string fArquivoBanco;

    private readonly List<SessaoTds> fSessoes = new List<SessaoTds>();

    private int fPorta;

    private TcpListener fOuvinte;

    private Thread fThreadOuvinte;

    private long fUltimaTransacao;

    #endregion

    #region Constructor

    /// <param name="arquivoBanco">Arquivo SQLite (criado se não existir).</param>
    /// <param name="porta">Porta TCP; 0 escolhe uma livre.</param>
    public ServidorTds(string arquivoBanco, int porta)
    {
      if (String.IsNullOrEmpty(arquivoBanco))
      {
        throw new ArgumentNullException("arquivoBanco");
      }
      this.fArquivoBanco = Path.GetFullPath(arquivoBanco);
      this.fPorta = porta;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// A porta em uso (a escolhida, depois de Iniciar, quando a pedida era 0).
    /// </summary>
    public int Porta
    {
      get { return this.fPorta; }
    }

    internal string ArquivoBanco
    {
      get { return this.fArquivoBanco; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Começa a escutar em 127.0.0.1, em threads de fundo; retorna logo.
    /// </summary>
    public void Iniciar()
    {
      if (this.fOuvinte != null)
      {
        return;
      }
      BancoSqlite.Preparar(this.fArquivoBanco);
      this.fOuvinte = new TcpListener(IPAddress.Loopback, this.fPorta);
      this.fOuvinte.Start();
      this.fPorta = ((IPEndPoint)this.fOuvinte.LocalEndpoint).Port;
      this.fThreadOuvinte = new Thread(this.Aceitar) { IsBackground = true, Name = "ServidorTds:" + this.fPorta };
      this.fThreadOuvinte.Start();
    }

    /// <summary>
    /// Para de escutar e fecha as sessões abertas.
    /// </summary>
    public void Parar()
    {
      TcpListener ouvinte = this.fOuvinte;
      if (ouvinte == null)
      {
        return;
      }
      this.fOuvinte = null;
      ouvinte.Stop();
      SessaoTds[] sessoes;
      lock (this.fSessoes)
      {
        sessoes = this.fSessoes.ToArray();
      }
      foreach (SessaoTds sessao in sessoes)
      {
        sessao.Fechar();
      }
      this.fThreadOuvinte.Join(2000);
      foreach (SessaoTds sessao in sessoes)
      {
        sessao.Aguardar(2000);
      }
    }

    public void Dispose()
    {
      this.Parar();
    }

    internal long NovaTransacao()
    {
      return Interlocked.Increment(ref this.fUltimaTransacao);
    }

    internal void Remover(SessaoTds sessao)
    {
      lock (this.fSessoes)
      {
        this.fSessoes.Remove(sessao);
      }
    }

    private void Aceitar()
    {
      TcpListener ouvinte = this.fOuvinte;
      int spid = 51;
      while (true)
      {
        TcpClient cliente;
        try
        {
          cliente = ouvinte.AcceptTcpClient();
        }
        catch (Exception)
        {
          return;
        }
        SessaoTds sessao = new SessaoTds(this, cliente, spid++);
        sessao.Iniciar();
        lock (this.fSessoes)
        {
          this.fSessoes.Add(sessao);
        }
      }
    }

    #endregion
  }
}
