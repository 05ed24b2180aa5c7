// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine:
// runs the T-SQL that Garlavel's DbSql sends on SQLite, rewriting what SQLite lacks.
namespace Garlavel.Stubs.SqlServer
{
  #region Usings

  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Globalization;
  using System.Linq;
  using System.Text.RegularExpressions;
  using Mono.Data.Sqlite;

  #endregion

  internal enum TipoColuna
  {
    Indefinido, Int, BigInt, Bit, Float, Decimal, DataHora, Texto
  }

  /// <summary>
  /// Uma coluna de resultado, no tipo que o SQL Server daria (Tamanho -1: MAX).
  /// </summary>
  internal class Coluna
  {
    public string Nome, NomeTipo, TabelaBase;
    public TipoColuna Tipo;
    public int Tamanho;
    public byte Precisao, Escala;
    public bool Nulavel = true, Identidade, Chave;
  }

  /// <summary>
  /// O efeito de uma instrução: linhas (Colunas != null) e/ou contagem (Afetados >= 0).
  /// </summary>
  internal class Resultado
  {
    public List<Coluna> Colunas;
    public List<object[]> Linhas = new List<object[]>();
    public bool Navegacao;
    public long Afetados = -1;
    public ushort Comando;
  }

  internal class ErroSql : Exception
  {
    public ErroSql(int numero, string mensagem) : base(mensagem)
    {
      this.Numero = numero;
    }

    public int Numero { get; private set; }
  }

  /// <summary>
  /// Uma sessão sobre o arquivo SQLite: divide o lote, traduz cada instrução e lê os resultados.
  /// </summary>
  internal class BancoSqlite : IDisposable
  {
    #region Private Fields

    private const RegexOptions Ic = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

    private static readonly Regex RxLexico = new Regex(@"'(?:[^']|'')*'|--[^\n]*|/\*.*?\*/", RegexOptions.Singleline);
    /// <summary>
    /// Splits only at a semicolon or before a SET ... ON/OFF, unlike SQL Server, which also runs
    /// statements separated by nothing but whitespace. Here two statements without a semicolon
    /// between them reach SQLite as one text.
    /// </summary>
    private static readonly Regex RxDividir = new Regex(@";|(?=\bSET\s+\w+\s+(?:ON|OFF)\b)", Ic);
    private static readonly Regex RxLiteral = new Regex("\x01(\\d+)\x01");
    private static readonly Regex RxTop = new Regex(@"^SELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?\s*", Ic);
    private static readonly Regex RxCatalogo = new Regex(@"\bINFORMATION_SCHEMA\.(TABLES|COLUMNS)\b", Ic);
    private static readonly Regex RxTexto = new Regex(@"\b(N?VARCHAR|N?CHAR|N?TEXT)\b(\s*\(\s*-?\d+\s*\))?", Ic);
    private static readonly Regex RxData = new Regex(@"\b(SMALLDATETIME|DATETIME2?|DATE)\b(?!\s+TEXT)", Ic);
    private static readonly Regex RxSet = new Regex(@"^SET\s+(\w+)\s+(ON|OFF)$", Ic);
    private static readonly Regex RxAddPk = new Regex(@"^ALTER\s+TABLE\s+(\S+)\s+ADD\s+CONSTRAINT\s+\S+\s+PRIMARY\s+KEY\s*(?:NONCLUSTERED|CLUSTERED)?\s*\((.+)\)$", Ic);
    private static readonly Regex RxAlterColumn = new Regex(@"^ALTER\s+TABLE\s+(\S+)\s+ALTER\s+COLUMN\s+(\S+)\s+(.+?)(\s+(NOT\s+)?NULL)?$", Ic);
    private static readonly Regex RxAdd = new Regex(@"^ALTER\s+TABLE\s+(\S+)\s+ADD\s+(?:COLUMN\s+)?(\S+)\s+(.+)$", Ic);
    private static readonly Regex RxTipo = new Regex(@"^\s*(\w+)\s*(?:\(\s*(-?\d+)\s*(?:,\s*(\d+)\s*)?\))?");

    /// <summary>
    /// T-SQL trocado antes de ir ao SQLite (sobre o texto com os literais já tirados).
    /// </summary>
    private static readonly string[,] Trocas =
    {
      { "\\bN(?=\x01)", String.Empty },
      { @"\(\s*MAX\s*\)", "(-1)" },
      { @"\bGETDATE\s*\(\s*\)", "strftime('%Y%m%d %H:%M:%S', 'now', 'localtime')" },
      { @"@@IDENTITY\b", "last_insert_rowid()" },
      { "\\bIDENT_CURRENT\\s*\\(\\s*(\x01\\d+\x01)\\s*\\)", "(SELECT seq FROM sqlite_sequence WHERE name = $1 COLLATE NOCASE)" },
      { @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*(?:NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT" }
    };

    private static readonly Dictionary<string, TipoColuna> Tipos = new Dictionary<string, TipoColuna>(StringComparer.OrdinalIgnoreCase)
    {
      { "INT", TipoColuna.Int }, { "INTEGER", TipoColuna.Int }, { "SMALLINT", TipoColuna.Int }, { "TINYINT", TipoColuna.Int },
      { "BIGINT", TipoColuna.BigInt }, { "LONG", TipoColuna.BigInt }, { "BIT", TipoColuna.Bit },
      { "FLOAT", TipoColuna.Float }, { "REAL", TipoColuna.Float }, { "DOUBLE", TipoColuna.Float },
      { "DATETIME", TipoColuna.DataHora }, { "DATETIME2", TipoColuna.DataHora }, { "SMALLDATETIME", TipoColuna.DataHora }, { "DATE", TipoColuna.DataHora },
      { "MONEY", TipoColuna.Decimal }, { "SMALLMONEY", TipoColuna.Decimal }, { "DECIMAL", TipoColuna.Decimal }, { "NUMERIC", TipoColuna.Decimal },
      { "NVARCHAR", TipoColuna.Texto }, { "VARCHAR", TipoColuna.Texto }, { "NCHAR", TipoColuna.Texto }, { "CHAR", TipoColuna.Texto },
      { "NTEXT", TipoColuna.Texto }, { "TEXT", TipoColuna.Texto }
    };

    private static readonly string[] FormatosData =
    {
      "yyyyMMdd", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.FFF", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFF",
      "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFF"
    };

    private readonly SqliteConnection fConexao;

    private readonly string fCatalogo;

    private bool fFmtOnly;

    private bool fNoBrowseTable;

    #endregion

    #region Constructor

    public BancoSqlite(string arquivo, string catalogo)
    {
      this.fCatalogo = catalogo;
      this.fConexao = Conectar(arquivo);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Cria o arquivo, se faltar. Modo WAL: leitores não esperam por quem escreve; quem escreve espera até 20 s.
    /// </summary>
    public static void Preparar(string arquivo)
    {
      Conectar(arquivo).Dispose();
    }

    /// <summary>
    /// Journal Mode na cadeia: sem ela, cada Open do Mono.Data.Sqlite volta o arquivo ao modo DELETE.
    /// </summary>
    private static SqliteConnection Conectar(string arquivo)
    {
      SqliteConnection conexao = new SqliteConnection("Data Source=" + arquivo + ";Journal Mode=WAL");
      conexao.Open();
      return conexao;
    }

    public void Dispose()
    {
      this.fConexao.Dispose();
    }

    /// <summary>
    /// Executa o lote até o fim ou até o primeiro erro. escopo: os SET valem só dentro (sp_executesql).
    /// </summary>
    public List<Resultado> ExecutarLote(string sql, IDictionary<string, object> parametros, bool escopo, out ErroSql erro)
    {
      bool fmtOnly = this.fFmtOnly, noBrowseTable = this.fNoBrowseTable;
      List<Resultado> resultados = new List<Resultado>();
      erro = null;
      // The batch stops at the first error and keeps the results gathered so far. SQL Server lets
      // a batch go on after statement-level errors such as a duplicate key (2627), unless
      // XACT_ABORT is on.
      try
      {
        List<string> literais = new List<string>();
        string codigo = RxLexico.Replace(sql, m =>
        {
          literais.Add(m.Value);
          return m.Value[0] == '\'' ? "\x01" + (literais.Count - 1) + "\x01" : " ";
        });
        foreach (string instrucao in RxDividir.Split(codigo).Select(s => s.Trim()).Where(s => s.Length > 0))
        {
          resultados.Add(this.Executar(instrucao, literais, parametros));
        }
      }
      catch (ErroSql e)
      {
        erro = e;
      }
      catch (SqliteException e)
      {
        // The message stays SQLite's own text, such as "no such table: x", under the SQL Server
        // number. SQL Server would give its own wording, e.g. "Invalid object name" for 208.
        string mensagem = e.Message.Substring(e.Message.IndexOf('\n') + 1);
        int numero = mensagem.StartsWith("no such table") ? 208 : mensagem.StartsWith("no such column") ? 207 :
          mensagem.Contains("syntax error") ? 102 : mensagem.Contains("constraint failed") ? 2627 : 50000;
        erro = new ErroSql(numero, mensagem);
      }
      catch (Exception e)
      {
        erro = new ErroSql(245, "Conversion failed: " + e.Message);
      }
      if (escopo)
      {
        this.fFmtOnly = fmtOnly;
        this.fNoBrowseTable = noBrowseTable;
      }
      return resultados;
    }

    public void Transacao(string comando)
    {
      this.Executar(comando);
    }

    /// <summary>
    /// Conexão reaproveitada do pool: volta ao estado de uma sessão nova.
    /// </summary>
    public void Reiniciar(bool desfazerTransacao)
    {
      this.fFmtOnly = this.fNoBrowseTable = false;
      try
      {
        if (desfazerTransacao)
        {
          this.Executar("ROLLBACK");
        }
      }
      catch (SqliteException)
      {
      }
    }

    private static string Restaurar(string sql, List<string> literais)
    {
      return RxLiteral.Replace(sql, m => literais[Int32.Parse(m.Groups[1].Value)]);
    }

    /// <summary>
    /// Tipos de coluna para o SQLite: datas com afinidade de texto (comparam como os literais 'yyyyMMdd'), textos sem distinção de caixa.
    /// </summary>
    private static string TipoDdl(string definicao)
    {
      return RxData.Replace(RxTexto.Replace(definicao, "$0 COLLATE NOCASE"), "$1 TEXT");
    }

    private static string Nome(string nome)
    {
      return Regex.Replace(nome.Trim(), @"^\[?dbo\]?\.", String.Empty, Ic).Trim('[', ']', '"');
    }

    private static string Aspas(string nome)
    {
      return "\"" + nome.Replace("\"", "\"\"") + "\"";
    }

    private Resultado Executar(string instrucao, List<string> literais, IDictionary<string, object> parametros)
    {
      string sql = instrucao;
      for (int i = 0; i < Trocas.GetLength(0); i++)
      {
        // GETDATE() becomes text in local time with whole seconds. A computed column holding it is
        // therefore inferred as nvarchar, unlike SQL Server, where GETDATE() is a datetime with
        // fractions of a second.
        sql = Regex.Replace(sql, Trocas[i, 0], Trocas[i, 1], Ic);
      }
      Match top = RxTop.Match(sql);
      if (top.Success)
      {
        sql = "SELECT " + top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
      }
      string verbo = Regex.Match(sql, @"^\w*").Value.ToUpperInvariant();
      if (verbo == "SET")
      {
        Match set = RxSet.Match(sql);
        bool ligado = set.Groups[2].Value.ToUpperInvariant() == "ON";
        string opcao = set.Groups[1].Value.ToUpperInvariant();
        // Only FMTONLY and NO_BROWSETABLE are kept. Any other SET option, such as NOCOUNT or
        // XACT_ABORT, is accepted and has no effect, so row counts still come back after SET
        // NOCOUNT ON, unlike in SQL Server.
        this.fFmtOnly = opcao == "FMTONLY" ? ligado : this.fFmtOnly;
        this.fNoBrowseTable = opcao == "NO_BROWSETABLE" ? ligado : this.fNoBrowseTable;
        return new Resultado();
      }
      if (verbo == "SELECT" || verbo == "WITH")
      {
        if (RxCatalogo.IsMatch(sql))
        {
          this.AtualizarCatalogo();
          sql = RxCatalogo.Replace(sql, "temp.information_schema_$1");
        }
        return this.Consultar(Restaurar(sql, literais), parametros);
      }
      if (this.fFmtOnly)
      {
        return new Resultado();
      }
      if (verbo == "ALTER")
      {
        this.Alterar(sql, literais);
        return new Resultado();
      }
      long afetados;
      using (SqliteCommand comando = this.Comando(Restaurar(verbo == "CREATE" ? TipoDdl(sql) : sql, literais), parametros))
      {
        afetados = comando.ExecuteNonQuery();
      }
      ushort cmd = (ushort)(verbo == "INSERT" ? 0xC3 : verbo == "DELETE" ? 0xC4 : verbo == "UPDATE" ? 0xC5 : 0);
      return new Resultado { Comando = cmd, Afetados = cmd == 0 ? -1 : afetados };
    }

    private void Executar(string sql)
    {
      using (SqliteCommand comando = this.Comando(sql, null))
      {
        comando.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Comando com os parâmetros no formato dos literais do DbSql (datas 'yyyyMMdd[ HH:mm:ss]', booleanos 1/0).
    /// </summary>
    private SqliteCommand Comando(string sql, IDictionary<string, object> parametros)
    {
      SqliteCommand comando = this.fConexao.CreateCommand();
      comando.CommandText = sql;
      comando.CommandTimeout = 20;
      foreach (KeyValuePair<string, object> parametro in parametros ?? new Dictionary<string, object>())
      {
        object valor = parametro.Value ?? DBNull.Value;
        if (valor is DateTime)
        {
          DateTime data = (DateTime)valor;
          valor = data.ToString(data.TimeOfDay.Ticks == 0 ? "yyyyMMdd" : "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        else if (valor is bool || valor is decimal)
        {
          // Decimal parameters are sent as double, so values with more digits than a double holds
          // lose precision. SQL Server keeps decimal parameters exact.
          valor = valor is bool ? (object)((bool)valor ? 1 : 0) : (double)(decimal)valor;
        }
        comando.Parameters.Add(new SqliteParameter(parametro.Key, valor));
      }
      return comando;
    }

    #endregion

    #region Consultas

    /// <summary>
    /// Tipo do SQL Server para um tipo declarado no CREATE TABLE (Indefinido se não houver).
    /// </summary>
    private static Coluna Mapear(string declarado)
    {
      Match m = RxTipo.Match(declarado ?? String.Empty);
      string nome = m.Groups[1].Value.ToLowerInvariant();
      int tamanho = m.Groups[2].Success ? Int32.Parse(m.Groups[2].Value) : 0;
      TipoColuna tipo;
      Tipos.TryGetValue(nome, out tipo);
      // SMALLINT and TINYINT are reported as int, and DATE, DATETIME2 and SMALLDATETIME as
      // datetime. SQL Server reports each declared type under its own name.
      Coluna coluna = new Coluna { Tipo = tipo, NomeTipo = new[] { nome, "int", "bigint", nome, "float", nome, "datetime", nome }[(int)tipo] };
      if (tipo == TipoColuna.Texto)
      {
        coluna.Tamanho = nome.EndsWith("text") ? -1 : m.Groups[2].Success ? tamanho : 4000;
      }
      else if (tipo == TipoColuna.Decimal)
      {
        bool money = nome.EndsWith("money");
        coluna.Precisao = (byte)(money ? 19 : m.Groups[2].Success ? Math.Min(tamanho, 38) : 18);
        coluna.Escala = (byte)(money ? 4 : m.Groups[3].Success ? Int32.Parse(m.Groups[3].Value) : 0);
      }
      return coluna;
    }

    private Resultado Consultar(string sql, IDictionary<string, object> parametros)
    {
      Resultado resultado = new Resultado { Colunas = new List<Coluna>(), Navegacao = this.fNoBrowseTable, Comando = 0xC1 };
      using (SqliteCommand comando = this.Comando(sql, parametros))
      using (SqliteDataReader leitor = comando.ExecuteReader())
      {
        DataTable esquema = leitor.GetSchemaTable();
        for (int i = 0; i < leitor.FieldCount; i++)
        {
          Coluna coluna = Mapear(leitor.GetDataTypeName(i));
          DataRow linha = esquema.Rows[i];
          coluna.Nome = leitor.GetName(i);
          if (coluna.Tipo != TipoColuna.Indefinido && !String.IsNullOrEmpty(linha["BaseTableName"] as string))
          {
            coluna.TabelaBase = (string)linha["BaseTableName"];
            coluna.Nulavel = !Equals(linha["AllowDBNull"], false);
            coluna.Chave = Equals(linha["IsKey"], true);
            coluna.Identidade = Equals(linha["IsAutoIncrement"], true);
          }
          resultado.Colunas.Add(coluna);
        }
        while (!this.fFmtOnly && leitor.Read())
        {
          object[] valores = new object[leitor.FieldCount];
          for (int i = 0; i < valores.Length; i++)
          {
            valores[i] = leitor.IsDBNull(i) ? null : leitor.GetValue(i);
          }
          resultado.Linhas.Add(valores);
        }
      }
      for (int i = 0; i < resultado.Colunas.Count; i++)
      {
        Coluna coluna = resultado.Colunas[i];
        List<object> valores = resultado.Linhas.Select(l => l[i]).Where(v => v != null).ToList();
        if (coluna.Tipo == TipoColuna.Indefinido)
        {
          Inferir(coluna, valores);
        }
        foreach (object[] linha in resultado.Linhas)
        {
          linha[i] = linha[i] == null ? null : Converter(linha[i], coluna);
        }
        coluna.Nulavel |= valores.Count < resultado.Linhas.Count;
      }
      resultado.Afetados = this.fFmtOnly ? -1 : resultado.Linhas.Count;
      return resultado;
    }

    /// <summary>
    /// Expressões (sem tipo declarado): o tipo sai dos valores.
    /// </summary>
    private static void Inferir(Coluna coluna, List<object> valores)
    {
      if (valores.Any(v => !(v is long || v is double)))
      {
        coluna.Tipo = TipoColuna.Texto;
        coluna.Tamanho = valores.Any(v => Convert.ToString(v, CultureInfo.InvariantCulture).Length > 4000) ? -1 : 4000;
      }
      else
      {
        coluna.Tipo = valores.Any(v => v is double) ? TipoColuna.Float :
          valores.All(v => (long)v >= Int32.MinValue && (long)v <= Int32.MaxValue) ? TipoColuna.Int : TipoColuna.BigInt;
      }
    }

    private static object Converter(object valor, Coluna coluna)
    {
      CultureInfo inv = CultureInfo.InvariantCulture;
      string texto = valor as string;
      DateTime data;
      switch (coluna.Tipo)
      {
        case TipoColuna.Int:
          return Convert.ToInt32(valor, inv);
        case TipoColuna.BigInt:
          return Convert.ToInt64(valor, inv);
        case TipoColuna.Bit:
          return valor is bool ? valor : Convert.ToDouble(valor, inv) != 0;
        case TipoColuna.Float:
          return Convert.ToDouble(valor, inv);
        case TipoColuna.Decimal:
          return Math.Round(Convert.ToDecimal(valor, inv), coluna.Escala, MidpointRounding.AwayFromZero);
        case TipoColuna.DataHora:
          if (valor is DateTime)
          {
            return valor;
          }
          if (DateTime.TryParseExact(texto, FormatosData, inv, DateTimeStyles.None, out data))
          {
            return data;
          }
          throw new ErroSql(241, "Conversion failed when converting date and/or time from character string.");
        default:
          return texto ?? Convert.ToString(valor, inv);
      }
    }

    /// <summary>
    /// INFORMATION_SCHEMA.TABLES e COLUMNS como tabelas temporárias, refeitas do catálogo do SQLite.
    /// </summary>
    private void AtualizarCatalogo()
    {
      const string N = " NVARCHAR(128) COLLATE NOCASE, ";
      this.Executar("CREATE TEMP TABLE IF NOT EXISTS information_schema_tables (TABLE_CATALOG" + N + "TABLE_SCHEMA" + N + "TABLE_NAME" + N + "TABLE_TYPE VARCHAR(10))");
      this.Executar("CREATE TEMP TABLE IF NOT EXISTS information_schema_columns (TABLE_CATALOG" + N + "TABLE_SCHEMA" + N + "TABLE_NAME" + N +
        "COLUMN_NAME" + N + "ORDINAL_POSITION INT, COLUMN_DEFAULT NVARCHAR(4000), IS_NULLABLE VARCHAR(3), DATA_TYPE NVARCHAR(128), " +
        "CHARACTER_MAXIMUM_LENGTH INT, CHARACTER_OCTET_LENGTH INT, NUMERIC_PRECISION INT, NUMERIC_PRECISION_RADIX INT, NUMERIC_SCALE INT, " +
        "DATETIME_PRECISION INT, CHARACTER_SET_CATALOG NVARCHAR(128), CHARACTER_SET_SCHEMA NVARCHAR(128), CHARACTER_SET_NAME NVARCHAR(128), " +
        "COLLATION_CATALOG NVARCHAR(128))");
      this.Executar("DELETE FROM temp.information_schema_tables");
      this.Executar("DELETE FROM temp.information_schema_columns");
      // Only SQLite tables are listed, always with schema dbo and type BASE TABLE. Unlike SQL
      // Server, views do not appear, either in TABLES or in COLUMNS.
      foreach (string tabela in this.Tabelas())
      {
        this.Inserir("information_schema_tables", this.fCatalogo, "dbo", tabela, "BASE TABLE");
        int ordem = 0;
        foreach (ColunaTabela campo in this.ColunasDe(tabela))
        {
          Coluna c = Mapear(campo.Tipo);
          object tamanho = c.Tipo == TipoColuna.Texto ? (object)c.Tamanho : null;
          object octetos = c.Tamanho > 0 && c.NomeTipo.StartsWith("n") ? (object)(2 * c.Tamanho) : tamanho;
          bool numero = c.Tipo == TipoColuna.Decimal;
          this.Inserir("information_schema_columns", this.fCatalogo, "dbo", tabela, campo.Nome, ++ordem, campo.Padrao, campo.NaoNulo || campo.AutoInc ? "NO" : "YES",
            c.NomeTipo, tamanho, octetos, numero ? (object)c.Precisao : null, numero ? (object)10 : null, numero ? (object)c.Escala : null, null, null, null, null, null);
        }
      }
    }

    private void Inserir(string tabela, params object[] valores)
    {
      using (SqliteCommand comando = this.Comando("INSERT INTO temp." + tabela + " VALUES (" + String.Join(", ", valores.Select((v, i) => "@p" + i).ToArray()) + ")", null))
      {
        for (int i = 0; i < valores.Length; i++)
        {
          comando.Parameters.Add(new SqliteParameter("@p" + i, valores[i] ?? DBNull.Value));
        }
        comando.ExecuteNonQuery();
      }
    }

    private List<string> Tabelas()
    {
      return this.Ler("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' ORDER BY name", null);
    }

    private List<string> Ler(string sql, string tabela)
    {
      List<string> valores = new List<string>();
      using (SqliteCommand comando = this.Comando(sql, new Dictionary<string, object> { { "@t", tabela } }))
      using (SqliteDataReader leitor = comando.ExecuteReader())
      {
        while (leitor.Read())
        {
          valores.Add(leitor.GetString(0));
        }
      }
      return valores;
    }

    #endregion

    #region Alter Table

    private class ColunaTabela
    {
      public string Nome, Tipo, Padrao;
      public bool NaoNulo, AutoInc;
      public int Chave;
    }

    private List<ColunaTabela> ColunasDe(string tabela)
    {
      bool autoIncremento = this.Ler("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @t", tabela)
        .Any(s => s.IndexOf("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase) >= 0);
      List<ColunaTabela> colunas = new List<ColunaTabela>();
      using (SqliteCommand comando = this.Comando("PRAGMA table_info(" + Aspas(tabela) + ")", null))
      using (SqliteDataReader leitor = comando.ExecuteReader())
      {
        while (leitor.Read())
        {
          ColunaTabela coluna = new ColunaTabela
          {
            Nome = Convert.ToString(leitor["name"]), Tipo = Convert.ToString(leitor["type"]), NaoNulo = Convert.ToInt32(leitor["notnull"]) != 0,
            Padrao = leitor["dflt_value"] as string, Chave = Convert.ToInt32(leitor["pk"])
          };
          coluna.AutoInc = autoIncremento && coluna.Chave == 1 && coluna.Tipo.ToUpperInvariant() == "INTEGER";
          colunas.Add(coluna);
        }
      }
      return colunas;
    }

    /// <summary>
    /// As formas de ALTER TABLE do DbSql; as que o SQLite não tem refazem a tabela.
    /// </summary>
    private void Alterar(string sql, List<string> literais)
    {
      Match m = RxAddPk.Match(sql);
      if (m.Success)
      {
        string[] nomes = m.Groups[2].Value.Split(',').Select(Nome).ToArray();
        this.Reconstruir(Nome(m.Groups[1].Value), true, colunas =>
        {
          for (int i = 0; i < nomes.Length; i++)
          {
            Achar(colunas, nomes[i]).Chave = i + 1;
          }
        });
        return;
      }
      m = RxAlterColumn.Match(sql);
      if (m.Success)
      {
        this.Reconstruir(Nome(m.Groups[1].Value), false, colunas =>
        {
          ColunaTabela coluna = Achar(colunas, Nome(m.Groups[2].Value));
          coluna.Tipo = m.Groups[3].Value;
          coluna.NaoNulo = m.Groups[5].Success;
        });
        return;
      }
      m = RxAdd.Match(sql);
      if (m.Success && Regex.IsMatch(m.Groups[3].Value, @"\bPRIMARY\s+KEY\b", Ic))
      {
        ColunaTabela nova = new ColunaTabela
        {
          Nome = Nome(m.Groups[2].Value), Chave = 1, AutoInc = Regex.IsMatch(m.Groups[3].Value, @"\bAUTOINCREMENT\b", Ic),
          Tipo = Regex.Replace(m.Groups[3].Value, @"\s*\b(PRIMARY\s+KEY|AUTOINCREMENT|NOT\s+NULL|NULL)\b", String.Empty, Ic).Trim()
        };
        this.Reconstruir(Nome(m.Groups[1].Value), true, colunas => colunas.Add(nova));
        return;
      }
      this.Executar(Restaurar(TipoDdl(sql), literais));
    }

    private static ColunaTabela Achar(List<ColunaTabela> colunas, string nome)
    {
      ColunaTabela coluna = colunas.FirstOrDefault(c => String.Equals(c.Nome, nome, StringComparison.OrdinalIgnoreCase));
      if (coluna == null)
      {
        throw new ErroSql(207, "Invalid column name '" + nome + "'.");
      }
      return coluna;
    }

    /// <summary>
    /// Refaz a tabela com as colunas mudadas, copiando as linhas e os índices.
    /// </summary>
    private void Reconstruir(string tabela, bool novaChave, Action<List<ColunaTabela>> mudar)
    {
      string nome = this.Tabelas().FirstOrDefault(t => String.Equals(t, tabela, StringComparison.OrdinalIgnoreCase));
      if (nome == null)
      {
        throw new ErroSql(4902, "Cannot find the object \"" + tabela + "\" because it does not exist or you do not have permissions.");
      }
      List<ColunaTabela> colunas = this.ColunasDe(nome);
      if (novaChave && colunas.Any(c => c.Chave > 0))
      {
        throw new ErroSql(1779, "Table '" + nome + "' already has a primary key defined on it.");
      }
      string antigas = String.Join(", ", colunas.Select(c => Aspas(c.Nome)).ToArray());
      mudar(colunas);
      List<string> definicoes = colunas.Select(c => Aspas(c.Nome) + " " + TipoDdl(c.Tipo) + (c.AutoInc ? " PRIMARY KEY AUTOINCREMENT" : c.NaoNulo ? " NOT NULL" : String.Empty) +
        (c.Padrao != null ? " DEFAULT " + c.Padrao : String.Empty)).ToList();
      string[] chaves = colunas.Where(c => c.Chave > 0 && !c.AutoInc).OrderBy(c => c.Chave).Select(c => Aspas(c.Nome)).ToArray();
      if (chaves.Length > 0)
      {
        definicoes.Add("PRIMARY KEY (" + String.Join(", ", chaves) + ")");
      }
      List<string> indices = this.Ler("SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = @t AND sql IS NOT NULL", nome);
      string temporaria = Aspas(nome + "__novo");
      this.Executar("SAVEPOINT reconstruir");
      try
      {
        this.Executar("CREATE TABLE " + temporaria + " (" + String.Join(", ", definicoes.ToArray()) + ")");
        this.Executar("INSERT INTO " + temporaria + " (" + antigas + ") SELECT " + antigas + " FROM " + Aspas(nome));
        this.Executar("DROP TABLE " + Aspas(nome));
        this.Executar("ALTER TABLE " + temporaria + " RENAME TO " + Aspas(nome));
        indices.ForEach(this.Executar);
        this.Executar("RELEASE reconstruir");
      }
      catch (Exception)
      {
        this.Executar("ROLLBACK TO reconstruir");
        this.Executar("RELEASE reconstruir");
        throw;
      }
    }

    #endregion
  }
}
