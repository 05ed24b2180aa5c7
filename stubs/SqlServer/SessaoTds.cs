// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine:
// one client connection speaking TDS 7.4 (prelogin, login, SQL batch, sp_executesql, transactions).
namespace Garlavel.Stubs.SqlServer
{
  #region Usings

  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Net.Sockets;
  using System.Text;
  using System.Threading;

  #endregion

  /// <summary>
  /// Serves one client connection on its own background thread. Executar reads whole TDS messages
  /// with LerMensagem and answers prelogin, login, SQL batch, RPC, transaction-manager and
  /// attention messages by writing tokens into fSaida. Enviar then splits that buffer into packets
  /// of the negotiated size. Login opens the BancoSqlite that later batches, sp_executesql calls
  /// and transactions run on. The loop ends when the client closes or sends a message type it does
  /// not handle; the database is then disposed and the session is removed from its ServidorTds.
  /// </summary>
  internal class SessaoTds
  {
    #region Private Fields

    /// <summary>
    /// SQL_Latin1_General_CP1_CI_AS.
    /// </summary>
    private static readonly byte[] Colacao = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

    /// <summary>
    /// Por TipoColuna (Int, BigInt, Bit, Float, Decimal, DataHora): o tipo de tamanho fixo (coluna NOT NULL), o anulável e o tamanho.
    /// </summary>
    private static readonly byte[] TipoFixo = { 0, 0x38, 0x7F, 0x32, 0x3E, 0, 0x3D };

    private static readonly byte[] TipoNulavel = { 0, 0x26, 0x26, 0x68, 0x6D, 0, 0x6F };

    private static readonly byte[] Tamanho = { 0, 4, 8, 1, 8, 0, 8 };

    private readonly ServidorTds fServidor;

    private readonly TcpClient fCliente;

    private readonly Stream fFluxo;

    private readonly BinaryReader fLeitor;

    private readonly int fSpid;

    private readonly MemoryStream fSaida = new MemoryStream();

    private readonly BinaryWriter fEscritor;

    private Thread fThread;

    private BancoSqlite fBanco;

    private int fTamanhoPacote = 4096;

    private int fTamanhoNegociado = 4096;

    private byte fNumeroPacote;

    private long fTransacao;

    #endregion

    #region Constructor

    public SessaoTds(ServidorTds servidor, TcpClient cliente, int spid)
    {
      this.fServidor = servidor;
      this.fCliente = cliente;
      this.fCliente.NoDelay = true;
      this.fFluxo = cliente.GetStream();
      this.fLeitor = new BinaryReader(this.fFluxo);
      this.fSpid = spid;
      this.fEscritor = new BinaryWriter(this.fSaida, Encoding.Unicode);
    }

    #endregion

    #region Methods

    public void Iniciar()
    {
      this.fThread = new Thread(this.Executar) { IsBackground = true, Name = "SessaoTds:" + this.fSpid };
      this.fThread.Start();
    }

    public void Fechar()
    {
      this.fCliente.Close();
    }

    public void Aguardar(int milissegundos)
    {
      this.fThread.Join(milissegundos);
    }

    private void Executar()
    {
      try
      {
        byte tipo;
        byte status;
        byte[] mensagem;
        while ((mensagem = this.LerMensagem(out tipo, out status)) != null)
        {
          if (tipo == 0x01 || tipo == 0x03 || tipo == 0x0E)
          {
            this.Reiniciar(status);
          }
          switch (tipo)
          {
            case 0x12:
              // The prelogin reply is the same fixed bytes whatever options the client sends,
              // whereas SQL Server answers according to the client's own prelogin options.
              this.fEscritor.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF, 9, 0, 0x0F, 0xA0, 0, 0, 0x02, 0, 0 });
              break;
            case 0x10:
              this.Login(mensagem);
              break;
            case 0x01:
              this.ExecutarSql(Encoding.Unicode.GetString(mensagem, BitConverter.ToInt32(mensagem, 0), mensagem.Length - BitConverter.ToInt32(mensagem, 0)), null, false);
              break;
            case 0x03:
              this.Rpc(mensagem);
              break;
            case 0x0E:
              this.Transacao(mensagem);
              break;
            case 0x06:
              this.Done(0xFD, 0x20, 0, 0);
              break;
            default:
              return;
          }
          this.Enviar();
          this.fTamanhoPacote = this.fTamanhoNegociado;
        }
      }
      catch (Exception e)
      {
        if (!(e is IOException || e is ObjectDisposedException || e is SocketException))
        {
          Console.Error.WriteLine("ServidorTds: " + e);
        }
      }
      finally
      {
        if (this.fBanco != null)
        {
          this.fBanco.Dispose();
        }
        this.fCliente.Close();
        this.fServidor.Remover(this);
      }
    }

    /// <summary>
    /// Junta os pacotes de uma mensagem (até o de status EOM); null quando o cliente fechou.
    /// </summary>
    private byte[] LerMensagem(out byte tipo, out byte status)
    {
      MemoryStream mensagem = new MemoryStream();
      byte[] cabecalho = this.fLeitor.ReadBytes(8);
      tipo = cabecalho.Length == 8 ? cabecalho[0] : (byte)0;
      status = cabecalho.Length == 8 ? cabecalho[1] : (byte)0;
      while (cabecalho.Length == 8)
      {
        int tamanho = ((cabecalho[2] << 8) | cabecalho[3]) - 8;
        byte[] corpo = this.fLeitor.ReadBytes(tamanho);
        mensagem.Write(corpo, 0, corpo.Length);
        if (corpo.Length < tamanho || (cabecalho[1] & 0x01) != 0)
        {
          return corpo.Length < tamanho ? null : mensagem.ToArray();
        }
        cabecalho = this.fLeitor.ReadBytes(8);
      }
      return null;
    }

    /// <summary>
    /// Manda a resposta acumulada em pacotes do tamanho combinado.
    /// </summary>
    private void Enviar()
    {
      this.fEscritor.Flush();
      byte[] dados = this.fSaida.ToArray();
      this.fSaida.SetLength(0);
      MemoryStream pacotes = new MemoryStream();
      int posicao = 0;
      do
      {
        int n = Math.Min(this.fTamanhoPacote - 8, dados.Length - posicao);
        bool ultimo = posicao + n >= dados.Length;
        byte[] cabecalho = { 0x04, (byte)(ultimo ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(this.fSpid >> 8), (byte)this.fSpid, ++this.fNumeroPacote, 0 };
        pacotes.Write(cabecalho, 0, 8);
        pacotes.Write(dados, posicao, n);
        posicao += n;
      }
      while (posicao < dados.Length);
      this.fFluxo.Write(pacotes.GetBuffer(), 0, (int)pacotes.Length);
    }

    /// <summary>
    /// Bit 0x08 (conexão reaproveitada): sessão nova, sem transação; 0x10: o mesmo, mantendo a transação.
    /// </summary>
    private void Reiniciar(byte status)
    {
      if ((status & 0x18) != 0 && this.fBanco != null)
      {
        bool desfazer = (status & 0x08) != 0;
        this.fBanco.Reiniciar(desfazer);
        if (desfazer)
        {
          this.fTransacao = 0;
        }
        this.EnvChange(18, new byte[0], new byte[0]);
      }
    }

    private void Login(byte[] login)
    {
      // Only the database name and the packet size are read from the login record. The user name
      // and password are never checked, whereas SQL Server authenticates them.
      int ib = BitConverter.ToUInt16(login, 68);
      string catalogo = Encoding.Unicode.GetString(login, ib, 2 * BitConverter.ToUInt16(login, 70));
      catalogo = String.IsNullOrEmpty(catalogo) ? "master" : catalogo;
      try
      {
        this.fBanco = new BancoSqlite(this.fServidor.ArquivoBanco, catalogo);
      }
      catch (Exception e)
      {
        this.Erro(4060, "Cannot open database \"" + catalogo + "\": " + e.Message);
        this.Done(0xFD, 0x02, 0, 0);
        return;
      }
      this.fTamanhoNegociado = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(login, 8)));
      this.EnvChange(1, catalogo, "master");
      this.EnvChange(7, Colacao, new byte[0]);
      this.EnvChange(2, "us_english", String.Empty);
      this.Token(0xAD, w =>
      {
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(w, "Microsoft SQL Server");
        w.Write(new byte[] { 9, 0, 0x0F, 0xA0 });
      });
      this.EnvChange(4, this.fTamanhoNegociado.ToString(), "4096");
      this.Done(0xFD, 0, 0, 0);
    }

    private void Transacao(byte[] mensagem)
    {
      int tipo = BitConverter.ToUInt16(mensagem, BitConverter.ToInt32(mensagem, 0));
      try
      {
        byte[] id = BitConverter.GetBytes(this.fTransacao);
        if (tipo == 5)
        {
          this.fBanco.Transacao("BEGIN IMMEDIATE");
          this.fTransacao = this.fServidor.NovaTransacao();
          this.EnvChange(8, BitConverter.GetBytes(this.fTransacao), new byte[0]);
        }
        else if (tipo == 7 || tipo == 8)
        {
          this.fBanco.Transacao(tipo == 7 ? "COMMIT" : "ROLLBACK");
          this.fTransacao = 0;
          this.EnvChange((byte)(tipo == 7 ? 9 : 10), new byte[0], id);
        }
        else
        {
          // Only begin, commit and rollback requests are handled. Any other transaction-manager
          // request, such as a save point, gets error 50000, where SQL Server would serve it.
          throw new ErroSql(50000, "Transaction manager request " + tipo + " not supported.");
        }
        this.Done(0xFD, 0, 0, 0);
      }
      catch (Exception e)
      {
        this.Erro(e is ErroSql ? ((ErroSql)e).Numero : 3902, e.Message);
        this.Done(0xFD, 0x02, 0, 0);
      }
    }

    /// <summary>
    /// sp_executesql (procedimento 10): @stmt, @params e os valores nomeados.
    /// </summary>
    private void Rpc(byte[] mensagem)
    {
      BinaryReader leitor = new BinaryReader(new MemoryStream(mensagem));
      leitor.BaseStream.Position = leitor.ReadInt32();
      int tamanhoNome = leitor.ReadUInt16();
      string procedimento = tamanhoNome == 0xFFFF ? "#" + leitor.ReadUInt16() : Encoding.Unicode.GetString(leitor.ReadBytes(2 * tamanhoNome));
      leitor.ReadUInt16();
      List<KeyValuePair<string, object>> valores = new List<KeyValuePair<string, object>>();
      try
      {
        while (leitor.BaseStream.Position < leitor.BaseStream.Length)
        {
          string nome = Encoding.Unicode.GetString(leitor.ReadBytes(2 * leitor.ReadByte()));
          leitor.ReadByte();
          valores.Add(new KeyValuePair<string, object>(nome, LerParametro(leitor)));
        }
        // Only sp_executesql runs, called by name or by procedure id 10. Other system procedures
        // that SQL Server provides, such as sp_prepare, get error 2812 as if missing. A call with
        // no parameters gets the same error.
        if ((procedimento != "#10" && !procedimento.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase)) || valores.Count == 0)
        {
          throw new ErroSql(2812, "Could not find stored procedure '" + procedimento + "'.");
        }
      }
      catch (ErroSql e)
      {
        this.Erro(e.Numero, e.Message);
        this.Done(0xFE, 0x02, 0, 0);
        return;
      }
      this.ExecutarSql(Convert.ToString(valores[0].Value), valores.Skip(2).ToDictionary(p => p.Key, p => p.Value), true);
    }

    /// <summary>
    /// Os tipos que o SqlClient dá aos valores .NET: int/long, bool, double, DateTime, decimal, string.
    /// </summary>
    private static object LerParametro(BinaryReader leitor)
    {
      byte tipo = leitor.ReadByte();
      if (tipo == 0xE7 || tipo == 0xEF)
      {
        int maximo = leitor.ReadUInt16();
        leitor.ReadBytes(5);
        if (maximo != 0xFFFF)
        {
          int n = leitor.ReadUInt16();
          return n == 0xFFFF ? null : Encoding.Unicode.GetString(leitor.ReadBytes(n));
        }
        if (leitor.ReadUInt64() == UInt64.MaxValue)
        {
          return null;
        }
        MemoryStream texto = new MemoryStream();
        for (uint parte = leitor.ReadUInt32(); parte != 0; parte = leitor.ReadUInt32())
        {
          texto.Write(leitor.ReadBytes((int)parte), 0, (int)parte);
        }
        return Encoding.Unicode.GetString(texto.ToArray());
      }
      // Only the types listed here are read. Any other parameter type, such as varbinary, varchar
      // or uniqueidentifier, gets error 8016, whereas SQL Server accepts them.
      if (tipo != 0x26 && tipo != 0x68 && tipo != 0x6D && tipo != 0x6F && tipo != 0x6A && tipo != 0x6C)
      {
        throw new ErroSql(8016, "Parameter type 0x" + tipo.ToString("X2") + " is not supported by this stand-in.");
      }
      leitor.ReadByte();
      byte escala = tipo == 0x6A || tipo == 0x6C ? leitor.ReadBytes(2)[1] : (byte)0;
      byte[] b = new byte[32];
      int tamanho = leitor.ReadByte();
      leitor.ReadBytes(tamanho).CopyTo(b, 0);
      switch (tamanho == 0 ? 0 : tipo)
      {
        case 0:
          return null;
        case 0x26:
          return tamanho == 1 ? b[0] : tamanho == 2 ? BitConverter.ToInt16(b, 0) : tamanho == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
        case 0x68:
          return b[0] != 0;
        case 0x6D:
          return tamanho == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
        case 0x6F:
          return Base1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
        default:
          return new decimal(BitConverter.ToInt32(b, 1), BitConverter.ToInt32(b, 5), BitConverter.ToInt32(b, 9), b[0] == 0, escala);
      }
    }

    /// <summary>
    /// Um lote (ou o @stmt de sp_executesql): cada instrução com seu DONE (DONEINPROC), o erro encerra.
    /// </summary>
    private void ExecutarSql(string sql, IDictionary<string, object> parametros, bool procedimento)
    {
      ErroSql erro;
      List<Resultado> resultados = this.fBanco.ExecutarLote(sql, parametros, procedimento, out erro);
      for (int i = 0; i < resultados.Count; i++)
      {
        Resultado resultado = resultados[i];
        if (resultado.Colunas != null)
        {
          this.EscreverResultado(resultado);
        }
        bool mais = procedimento || erro != null || i < resultados.Count - 1;
        this.Done((byte)(procedimento ? 0xFF : 0xFD), (ushort)((mais ? 0x01 : 0) | (resultado.Afetados >= 0 ? 0x10 : 0)), resultado.Comando, Math.Max(0, resultado.Afetados));
      }
      if (erro != null)
      {
        this.Erro(erro.Numero, erro.Message);
      }
      if (procedimento)
      {
        this.fEscritor.Write((byte)0x79);
        this.fEscritor.Write(erro == null ? 0 : -6);
        this.Done(0xFE, (ushort)(erro == null ? 0 : 0x02), 0, 0);
      }
      else if (erro != null || resultados.Count == 0)
      {
        this.Done(0xFD, (ushort)(erro == null ? 0 : 0x02), 0, 0);
      }
    }

    #endregion

    #region Tokens

    private static void BVarChar(BinaryWriter w, string texto)
    {
      w.Write((byte)texto.Length);
      w.Write(Encoding.Unicode.GetBytes(texto));
    }

    private static void UsVarChar(BinaryWriter w, string texto)
    {
      w.Write((ushort)texto.Length);
      w.Write(Encoding.Unicode.GetBytes(texto));
    }

    /// <summary>
    /// Token com tamanho USHORT à frente do corpo.
    /// </summary>
    private void Token(byte token, Action<BinaryWriter> corpo)
    {
      MemoryStream dados = new MemoryStream();
      BinaryWriter w = new BinaryWriter(dados);
      corpo(w);
      w.Flush();
      this.fEscritor.Write(token);
      this.fEscritor.Write((ushort)dados.Length);
      this.fEscritor.Write(dados.ToArray());
    }

    /// <summary>
    /// ENVCHANGE; os valores são B_VARCHAR (texto) ou B_VARBYTE (bytes).
    /// </summary>
    private void EnvChange(byte tipo, object novo, object antigo)
    {
      this.Token(0xE3, w =>
      {
        w.Write(tipo);
        foreach (object valor in new[] { novo, antigo })
        {
          byte[] bytes = valor as byte[] ?? Encoding.Unicode.GetBytes((string)valor);
          w.Write((byte)(valor is string ? bytes.Length / 2 : bytes.Length));
          w.Write(bytes);
        }
      });
    }

    private void Erro(int numero, string mensagem)
    {
      this.Token(0xAA, w =>
      {
        w.Write(numero);
        w.Write((byte)1);
        w.Write((byte)16);
        UsVarChar(w, mensagem);
        BVarChar(w, "GARLAVEL");
        BVarChar(w, String.Empty);
        w.Write(1);
      });
    }

    private void Done(byte token, ushort status, ushort comando, long linhas)
    {
      this.fEscritor.Write(token);
      this.fEscritor.Write(status);
      this.fEscritor.Write(comando);
      this.fEscritor.Write(linhas);
    }

    /// <summary>
    /// COLMETADATA, com TABNAME e COLINFO em modo de navegação (NO_BROWSETABLE), e as linhas.
    /// </summary>
    private void EscreverResultado(Resultado resultado)
    {
      BinaryWriter w = this.fEscritor;
      w.Write((byte)0x81);
      w.Write((ushort)resultado.Colunas.Count);
      foreach (Coluna c in resultado.Colunas)
      {
        w.Write(0u);
        w.Write((ushort)((c.Nulavel ? 0x01 : 0) | (c.Identidade ? 0x10 : 0x08)));
        switch (c.Tipo)
        {
          case TipoColuna.Decimal:
            w.Write(new byte[] { 0x6A, 17, c.Precisao, c.Escala });
            break;
          case TipoColuna.Texto:
            w.Write((byte)0xE7);
            w.Write((ushort)(c.Tamanho < 0 || c.Tamanho > 4000 ? 0xFFFF : 2 * c.Tamanho));
            w.Write(Colacao);
            break;
          default:
            w.Write(c.Nulavel ? new byte[] { TipoNulavel[(int)c.Tipo], Tamanho[(int)c.Tipo] } : new byte[] { TipoFixo[(int)c.Tipo] });
            break;
        }
        BVarChar(w, c.Nome);
      }
      if (resultado.Navegacao)
      {
        List<string> tabelas = resultado.Colunas.Where(c => c.TabelaBase != null).Select(c => c.TabelaBase).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        this.Token(0xA4, t => tabelas.ForEach(tabela =>
        {
          t.Write((byte)1);
          UsVarChar(t, tabela);
        }));
        this.Token(0xA5, t =>
        {
          for (int i = 0; i < resultado.Colunas.Count; i++)
          {
            Coluna c = resultado.Colunas[i];
            t.Write((byte)(i + 1));
            t.Write((byte)(tabelas.FindIndex(n => String.Equals(n, c.TabelaBase, StringComparison.OrdinalIgnoreCase)) + 1));
            t.Write((byte)((c.Chave ? 0x08 : 0) | (c.TabelaBase == null ? 0x04 : 0)));
          }
        });
      }
      foreach (object[] linha in resultado.Linhas)
      {
        w.Write((byte)0xD1);
        for (int i = 0; i < linha.Length; i++)
        {
          EscreverValor(w, resultado.Colunas[i], linha[i]);
        }
      }
    }

    private static void EscreverValor(BinaryWriter w, Coluna c, object valor)
    {
      if (c.Tipo == TipoColuna.Texto)
      {
        byte[] texto = valor == null ? null : Encoding.Unicode.GetBytes((string)valor);
        bool plp = c.Tamanho < 0 || c.Tamanho > 4000;
        if (!plp)
        {
          w.Write((ushort)(texto == null ? 0xFFFF : texto.Length));
        }
        else
        {
          w.Write(texto == null ? UInt64.MaxValue : (ulong)texto.Length);
        }
        if (texto != null)
        {
          if (plp && texto.Length > 0)
          {
            w.Write(texto.Length);
          }
          w.Write(texto);
          if (plp)
          {
            w.Write(0);
          }
        }
        return;
      }
      if (valor == null)
      {
        w.Write((byte)0);
        return;
      }
      if (c.Tipo == TipoColuna.Decimal)
      {
        decimal numero = (decimal)valor;
        int[] partes = decimal.GetBits(decimal.Truncate(Math.Abs(numero) * (decimal)Math.Pow(10, c.Escala)));
        w.Write((byte)17);
        w.Write((byte)(numero < 0 ? 0 : 1));
        w.Write(partes[0]);
        w.Write(partes[1]);
        w.Write(partes[2]);
        w.Write(0);
        return;
      }
      if (c.Nulavel)
      {
        w.Write(Tamanho[(int)c.Tipo]);
      }
      switch (c.Tipo)
      {
        case TipoColuna.Int:
          w.Write((int)valor);
          break;
        case TipoColuna.BigInt:
          w.Write((long)valor);
          break;
        case TipoColuna.Bit:
          w.Write((byte)((bool)valor ? 1 : 0));
          break;
        case TipoColuna.Float:
          w.Write((double)valor);
          break;
        default:
          DateTime data = (DateTime)valor;
          long tiques = (long)Math.Round(data.TimeOfDay.Ticks * 0.3 / TimeSpan.TicksPerMillisecond);
          w.Write((data.Date - Base1900).Days + (tiques >= 25920000 ? 1 : 0));
          w.Write((uint)(tiques >= 25920000 ? 0 : tiques));
          break;
      }
    }

    #endregion
  }
}
