/*
 * Wraps one Access (OLE DB) or SQL Server connection and turns the application's calls into SQL
 * text for whichever engine was chosen at construction. The constructors resolve the database file
 * and pick the engine and connection string, sharing static defaults so later default instances
 * reuse the first choice. Each execute, fill and schema helper opens the connection on demand and
 * closes it afterwards, unless it was already open, as it is while a transaction from Begin is
 * active. Update builds INSERT or UPDATE text from a row plus a cached schema model, then reads
 * identity values back. The Con_ helpers return dialect-specific SQL fragments chosen by Tipo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Reflection;

namespace Garlavel {
	/// <summary>
	/// Holds one connection, an optional transaction and a per-instance cache of table schemas;
	/// Dispose releases the connection and the cached tables.
	/// </summary>
	public class DbSql : IDisposable {
		#region VariáveisGlobais
		/// <summary>
		/// Set only when the constructor cannot find or create the database file; read it together
		/// with Sucesso.
		/// </summary>
		public String Mensagem;
		/// <summary>
		/// Text size that requests the engine's unbounded text type (LONGTEXT on Access,
		/// NVARCHAR(MAX) on SQL Server) instead of VARCHAR.
		/// </summary>
		public const int TEXTO_MAXIMO = -2;
		/// <summary>
		/// Text size meaning "use the default"; GetTypeNameOleDb turns it, like 0, into
		/// VARCHAR(50).
		/// </summary>
		public const int TEXTO_VAZIO = -1;
		/// <summary>
		/// Multiplier that splits ids into per-unit blocks: GetContadorComplementar returns unit *
		/// 1000000 + id, so unit 3 and id 42 give 3000042.
		/// </summary>
		public const int CONTADOR_COMPLEMENTAR = 1000000;
		/// <summary>
		/// Static defaults shared by every instance in the process: whichever constructor fills
		/// them first fixes the connection string, connection type and engine that later
		/// default-path instances copy.
		/// </summary>
		internal static string DefaultConnectionString { get; set; }

		internal static Type defaultConnectionType;
		public static Tipos defaultTipo;
		private string fConnectionString;
		private Type fConnectionType;
		/// <summary>
		/// Created lazily by OpenConnection and set back to null by CloseConnection, so helpers
		/// test IsConnectionOpen before using it.
		/// </summary>
		private IDbConnection fConnection = null;
		/// <summary>
		/// 0 marks "not loaded yet"; IdUnidadeAtual fills it on first read.
		/// </summary>
		private int fIdUnidadeAtual = 0;
		private string fDbArquivo;
		private string fDbSenha;
		/// <summary>
		/// Null until GetProximoID first reads the setting from Tabela_Habilita; cached after that.
		/// </summary>
		private Nullable<bool> fUsaUN = null;
		/// <summary>
		/// Template database bytes written to disk when the requested file does not exist; only the
		/// three-argument constructor sets it, before path resolution runs.
		/// </summary>
		private byte[] fArquivoPadraoBuffer = null;

		/// <summary>
		/// Format templates for String.Format; the SQL Server one takes server {0}, database {1},
		/// password {2} and user {3}, and every call passes its arguments in that order.
		/// </summary>
		private const string Access_ConnectionString_Senha = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Jet OLEDB:Database Password={1};OLE DB Services=-4;";
		private const string Access_ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id=admin;Password={1};OLE DB Services=-4;";
		private const string SqlServer_ConnectionString = "Data Source={0};Initial Catalog={1};Persist Security Info=True;User ID={3};Password={2}";

		public string ConnectionString { get; set; }
		/// <summary>
		/// Filled by LoadFromConnectionString from a SQL Server connection string and then fed back
		/// into SqlServer_ConnectionString to rebuild it.
		/// </summary>
		public string SqlServerName { get; set; }
		public string SqlDatabase { get; set; }
		public string SqlPassword { get; set; }
		public string SqlUserName { get; set; }

		public bool IsConnectionOpen {
			get {
				if (fConnection != null && fConnection.State == ConnectionState.Open) {
					return true;
				} else {
					return false;
				}
			}
		}
		/// <summary>
		/// Becomes false only when the constructor cannot locate or create the database file;
		/// callers check it before using the instance.
		/// </summary>
		public bool Sucesso = true;
		/// <summary>
		/// True between Begin and Commit or Rollback; Begin refuses to start a second one while it
		/// is set.
		/// </summary>
		private bool inTransaction = false;

		/// <summary>
		/// Reads Minha_UN from Tabela_Config on first use and caches it; a null or failed read
		/// becomes 1. Because 0 doubles as the "not loaded" marker, a stored 0 is queried again on
		/// every read.
		/// </summary>
		public int IdUnidadeAtual {
			get {
				if (fIdUnidadeAtual == 0) {
					object o = ExecuteScalar("SELECT Minha_UN FROM Tabela_Config");
					if (o == null || o == DBNull.Value) { o = 1; }
					fIdUnidadeAtual = Convert.ToInt32(o);
				}
				return fIdUnidadeAtual;
			}
		}
		public string DbArquivo {
			get { return fDbArquivo; }
		}
		public string DbSenha {
			get { return fDbSenha; }
		}
		public Nullable<bool> UsaUN {
			get { return fUsaUN; }
			set { fUsaUN = value; }
		}
		public byte[] ArquivoPadraoBuffer {
			get { return fArquivoPadraoBuffer; }
		}
		#endregion

		/// <summary>
		/// Uses the static default file and password and the shared default connection settings
		/// (padrao = true).
		/// </summary>
		public DbSql() {
			Interno_DbSql(ArquivoPadrao, SenhaPadrao, true);
		}
		/// <summary>
		/// Opens a specific file with the default password; padrao = false, so the static defaults
		/// are neither read nor changed.
		/// </summary>
		public DbSql(string arquivo) {
			Interno_DbSql(arquivo, SenhaPadrao, false);
		}
		/// <summary>
		/// The template buffer is stored before Interno_DbSql runs because that method writes it
		/// out when the file is missing.
		/// </summary>
		public DbSql(string arquivo, string senha, byte[] arquivoPadraoBuffer) {
			fArquivoPadraoBuffer = arquivoPadraoBuffer;
			Interno_DbSql(arquivo, senha, false);
		}
		public DbSql(string arquivo, string senha) {
			Interno_DbSql(arquivo, senha, false);
		}
		/// <summary>
		/// Builds the connection straight from a configuration object and overwrites the static
		/// defaults, so a later parameterless instance copies this engine and string instead of
		/// reading a file.
		/// </summary>
		public DbSql(DbConfig configObject) {
			// A null config falls back to the parameterless path.
			if (configObject == null) {
				Interno_DbSql(ArquivoPadrao, SenhaPadrao, true);
				return;
			}
			this.fIdUnidadeAtual = configObject.IdUnidade;
			this.fDbArquivo = configObject.DbArquivo;
			// DbTipo is an int compared with the numeric value of Tipos.SQLServer; any other value
			// selects Access with the configured file and password.
			if (configObject.DbTipo == Convert.ToInt32(Tipos.SQLServer)) {
				DbSql.DefaultConnectionString = String.Format(SqlServer_ConnectionString, configObject.DbServidor, configObject.DbDatabase, configObject.DbSenha, configObject.DbUsuario);
				DbSql.defaultConnectionType = typeof(SqlConnection);
				DbSql.defaultTipo = Tipos.SQLServer;
			} else {
				DbSql.DefaultConnectionString = String.Format(Access_ConnectionString_Senha, configObject.DbArquivo, configObject.DbSenha);
				DbSql.defaultConnectionType = typeof(OleDbConnection);
				DbSql.defaultTipo = Tipos.Access;
			}
			this.fConnectionString = DbSql.DefaultConnectionString;
			this.fConnectionType = DbSql.defaultConnectionType;
			this.fTipo = DbSql.defaultTipo;

			// Parses the formatted string back so the SqlServer* properties describe this
			// connection.
			if (this.fTipo == Tipos.SQLServer) {
				LoadFromConnectionString(this.fConnectionString);
			}
		}

		/// <summary>
		/// Resolves the file path, creates the file from the template buffer if needed, then picks
		/// the engine. With padrao it reads and fills the static defaults; otherwise it sets only
		/// this instance. A non-empty Connect string on the Tabela_Config table, read through
		/// GetTableConfigConnect, selects SQL Server; an empty one selects Access.
		/// </summary>
		private void Interno_DbSql(string arquivo, string senha, bool padrao) {
			// A bare name with no backslash is tried in the current directory first and otherwise
			// placed under the application base directory; a name that already has a backslash is
			// used as given.
			if (!arquivo.Contains("\\")) {
				if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), arquivo))) {
					arquivo = Path.Combine(Directory.GetCurrentDirectory(), arquivo);
				} else {
					arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivo);
				}
			}
			// For a missing file the template bytes are written if present; with no buffer or a
			// failed write, Sucesso turns false and the method returns before any connection
			// settings are assigned.
			if (!File.Exists(arquivo)) {
				bool encontrou = false;
				if (ArquivoPadraoBuffer != null && ArquivoPadraoBuffer.Length > 0) {
					try {
						File.WriteAllBytes(arquivo, ArquivoPadraoBuffer);
						encontrou = true;
					} catch (Exception) { }
				}
				if (!encontrou) {
					this.Sucesso = false;
					this.Mensagem = "O programa não encontrou a base de dados";
					return;
				}
			}
			this.fDbArquivo = arquivo;
			this.fDbSenha = senha;
			if (padrao) {
				// Only the first default-path instance opens the file here; later ones copy the
				// static values in the else branch below.
				if (String.IsNullOrEmpty(DefaultConnectionString)) {
					try {
						DbSql.DefaultConnectionString = GetTableConfigConnect(arquivo, senha);
						// The raw Connect text is also kept in
						// SqlServer_string_inner_join_consultas; GetTableConfigConnect runs a
						// second time to get it.
						DbSql.SqlServer_string_inner_join_consultas = GetTableConfigConnect(arquivo, senha);
					} catch (Exception e) {
						// A COMException carrying this particular error code shows a message and
						// kills the process; any other failure only shows the exception text and
						// continues, ending up on Access.
						if (e.InnerException != null && e.InnerException is System.Runtime.InteropServices.COMException &&
							((System.Runtime.InteropServices.COMException)e.InnerException).ErrorCode == -2146825257) {
							MessageBox.Show("A base de dados do Garlavel não se encontra na versão 9!", "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							Process.GetCurrentProcess().Kill();
						}
						MessageBox.Show("Problema ao abrir o mdb com DAO. \n" + e.ToString());
					}
					// Empty Connect: Access with the database-password template.
					if (String.IsNullOrEmpty(DefaultConnectionString)) {
						DbSql.DefaultConnectionString = String.Format(Access_ConnectionString_Senha, arquivo, senha);
						DbSql.defaultConnectionType = typeof(OleDbConnection);
						DbSql.defaultTipo = Tipos.Access;
					} else {
						// Non-empty Connect: extract server, database, user and password from the
						// linked-table string and rebuild a SQL Server connection string from
						// them.
						LoadFromConnectionString(DbSql.DefaultConnectionString);
						DbSql.DefaultConnectionString = String.Format(SqlServer_ConnectionString, SqlServerName, SqlDatabase, SqlPassword, SqlUserName);
						DbSql.defaultConnectionType = typeof(SqlConnection);
						DbSql.defaultTipo = Tipos.SQLServer;
					}
					this.fConnectionString = DbSql.DefaultConnectionString;
					this.fConnectionType = DbSql.defaultConnectionType;
					this.fTipo = DbSql.defaultTipo;

					if (this.fTipo == Tipos.SQLServer) {
						LoadFromConnectionString(DbSql.DefaultConnectionString);
					}
				} else {
					// Defaults already set by an earlier instance or the DbConfig constructor:
					// reuse them without opening the file.
					this.fConnectionString = DbSql.DefaultConnectionString;
					this.fConnectionType = DbSql.defaultConnectionType;
					this.fTipo = DbSql.defaultTipo;

					if (this.fTipo == Tipos.SQLServer) {
						LoadFromConnectionString(this.fConnectionString);
					}
				}
			} else {
				// On the non-default path the linked-table check runs only when senha is empty;
				// with a password the file is always treated as Access.
				try {
					if (String.IsNullOrEmpty(senha)) { 
					this.fConnectionString = GetTableConfigConnect(arquivo, senha);
					}
				} catch (Exception e) {
					MessageBox.Show("Problema ao abrir o mdb com DAO. \n" + e.ToString());
				}
				if (String.IsNullOrEmpty(this.fConnectionString)) {
					// No password: the Access template with User Id=admin; otherwise the
					// database-password template.
					if (String.IsNullOrEmpty(senha)) {
						this.fConnectionString = String.Format(Access_ConnectionString, arquivo, senha);
					} else {
						this.fConnectionString = String.Format(Access_ConnectionString_Senha, arquivo, senha);
					}
					fConnectionType = typeof(OleDbConnection);
					fTipo = Tipos.Access;
				} else {
					LoadFromConnectionString(this.fConnectionString);
					this.fConnectionString = String.Format(SqlServer_ConnectionString, SqlServerName, SqlDatabase, SqlPassword, SqlUserName);
					fConnectionType = typeof(SqlConnection);
					fTipo = Tipos.SQLServer;
				}
			}
		}

		/// <summary>
		/// Splits on ';' and, for each key pair, takes the text after the first '=' of the first
		/// segment whose upper-cased start matches. "Data Source=SRV;Initial Catalog=DB;User
		/// ID=u;Password=p" gives SRV, DB, p and u. A missing key yields null, and a value
		/// containing '=' is cut at that character.
		/// </summary>
		private void LoadFromConnectionString(string connectionString) {
			var array = connectionString.Split(';');
			this.SqlServerName = array.Where(item => item.ToUpper().StartsWith("SERVER") || item.ToUpper().StartsWith("DATA SOURCE")).Select(item => item.Split('=')[1]).FirstOrDefault();
			this.SqlDatabase = array.Where(item => item.ToUpper().StartsWith("DATABASE") || item.ToUpper().StartsWith("INITIAL CATALOG")).Select(item => item.Split('=')[1]).FirstOrDefault();
			this.SqlPassword = array.Where(item => item.ToUpper().StartsWith("PWD") || item.ToUpper().StartsWith("PASSWORD")).Select(item => item.Split('=')[1]).FirstOrDefault();
			this.SqlUserName = array.Where(item => item.ToUpper().StartsWith("UID") || item.ToUpper().StartsWith("USER ID")).Select(item => item.Split('=')[1]).FirstOrDefault();
		}

		/// <summary>
		/// Creates the connection object from the stored type and string on first call, then tries
		/// Open up to five times; after each failure it waits about 300 ms (30 × 10 ms) while
		/// pumping Windows messages so the UI keeps responding. Returns false after five failures
		/// and drops the exception; helpers in this class do not check the result, so their next
		/// command fails inside their own try blocks.
		/// </summary>
		public bool OpenConnection() {
			bool status = false;
			if (fConnection == null) {
				// Activator invokes the connection-string constructor of OleDbConnection or
				// SqlConnection.
				fConnection = (IDbConnection)Activator.CreateInstance(fConnectionType, fConnectionString);
			}
			Exception exception = null;
			for (int i = 0; i < 5; i++) {
				exception = null;
				try {
					if (fConnection.State != ConnectionState.Open) {
						fConnection.Open();
					}
				} catch (Exception e) {
					exception = e;
				}

				if (exception == null) {
					status = true;
					break;
				}

				for (int d = 0; d < 3000/100; d++) {
					Application.DoEvents();
					Thread.Sleep(10);
				}
			}

			return status;
		}
		/// <summary>
		/// Closes and disposes the connection and drops the reference, so the next OpenConnection
		/// builds a new object.
		/// </summary>
		public void CloseConnection() {
			if (fConnection != null) {
				if (fConnection.State == ConnectionState.Open) {
					fConnection.Close();
				}
				fConnection.Dispose();
				fConnection = null;
			}
		}

		/// <summary>
		/// Runs a query and returns the first column of its first row in Dados. Dados starts as
		/// DBNull, so a failure leaves DBNull, while a query with no rows gives null from ADO.NET;
		/// errors set Sucesso false and Mensagem instead of throwing.
		/// </summary>
		public ItemResult<object> ExecuteScalarResult(string commandText) {
			ItemResult<object> result = new ItemResult<object>() {
				Sucesso = true,
				Dados = DBNull.Value
			};
			bool closeAfterExecute = false;
			try {
				// Pattern shared by the helpers: remember whether this call opened the connection,
				// so a connection the caller opened, or one held by a transaction, is left open.
				if (!this.IsConnectionOpen) {
					closeAfterExecute = true;
					OpenConnection();
				}
				IDbCommand command = fConnection.CreateCommand();
				// Commands join the active transaction; SqlClient rejects a command without it on
				// a connection that has a pending local transaction.
				command.Transaction = this.fTransaction;
				command.CommandText = commandText;
				result.Dados = command.ExecuteScalar();
			} catch (Exception e) {
				result.Sucesso = false;
				result.Mensagem = e.Message;
			} finally {
				if (closeAfterExecute) {
					CloseConnection();
				}
			}

			return result;
		}
		/// <summary>
		/// Returns only Dados, so a failed query looks the same as a NULL column (DBNull).
		/// </summary>
		public object ExecuteScalar(string sql) {
			return this.ExecuteScalarResult(sql).Dados;
		}
		/// <summary>
		/// Like ExecuteScalarResult but returns the affected-row count; Dados stays -1 when the
		/// command fails.
		/// </summary>
		public ItemResult<int> ExecuteNonQueryResult(string commandText) {
			ItemResult<int> result = new ItemResult<int>() {
				Sucesso = true,
				Dados = -1
			};
			bool closeAfterExecute = false;
			try {
				if (!this.IsConnectionOpen) {
					closeAfterExecute = true;
					OpenConnection();
				}
				IDbCommand command = fConnection.CreateCommand();
				command.Transaction = this.fTransaction;
				command.CommandText = commandText;
				result.Dados = command.ExecuteNonQuery();
				command.Dispose();
			} catch (Exception e) {
				result.Sucesso = false;
				result.Mensagem = e.Message;
			} finally {
				if (closeAfterExecute) {
					CloseConnection();
				}
			}

			return result;
		}
		/// <summary>
		/// Returns -1 on failure, without the error message.
		/// </summary>
		public int ExecuteNonQuery(string commandText) {
			return ExecuteNonQueryResult(commandText).Dados;
		}

		/// <summary>
		/// The SQL Server form keeps the leading digits: PATINDEX finds the first non-digit in the
		/// text with a space appended, so '123abc' gives position 4, and LEFT keeps '123' before
		/// converting to INT.
		/// </summary>
		public string Con_Val(string expressao) {
			if (Tipo == Tipos.Access) {
				return " VAL(" + expressao + ") ";
			} else {
				return " CONVERT(INT, LEFT(" + expressao + ",PATINDEX('%[^0-9]%'," + expressao + "+' ')-1)) ";
			}
		}
		/// <summary>
		/// Looks the table up by name in the Tables schema collection, restrictions being {catalog,
		/// schema, name, type}; a schema error yields an empty table and so false.
		/// </summary>
		public bool TabelaExiste(string tabela) {
			bool ret = false;
			using (DataTable dtTabela = GetSchema("Tables", new string[] { null, null, tabela, null })) {
				ret = (dtTabela != null && dtTabela.Rows.Count > 0);
			}
			return ret;
		}
		/// <summary>
		/// Loads every column of the table and filters by COLUMN_NAME with a DataTable filter
		/// expression built around the name.
		/// </summary>
		public bool CampoExiste(string tabela, string campo) {
			bool ret = false;
			using (DataTable dtColuna = GetSchema("columns", new string[] { null, null, tabela, null })) {
				ret = (dtColuna != null && dtColuna.Rows.Count > 0 && dtColuna.Select("COLUMN_NAME = '" + campo + "'").Length > 0);
			}
			return ret;
		}
		/// <summary>
		/// SELECT TOP 1 1 returns 1 when any row exists and null when none; a failing query gives
		/// DBNull, which also reads as false.
		/// </summary>
		public bool ExisteRegistros(string tabela) {
			object v = ExecuteScalar(String.Format("SELECT TOP 1 1 FROM {0}", tabela));
			if (v == null || v == DBNull.Value) { return false; } else { return (Convert.ToInt32(v) > 0); }
		}
		public void Excluir(string tabela, string campo, object valor) {
			bool closeAfterExecute = false;
			try {
				if (!this.IsConnectionOpen) {
					closeAfterExecute = true;
					OpenConnection();
				}
				using (IDbCommand command = fConnection.CreateCommand()) {
					command.Transaction = this.fTransaction;
					IDbDataParameter parametro = command.CreateParameter();
					parametro.ParameterName = "@valor";
					// A null value is sent as DBNull.
					parametro.Value = valor ?? DBNull.Value;
					command.Parameters.Add(parametro);
					command.CommandText = String.Format("DELETE FROM {0} WHERE {1} = {2}", tabela, campo, fConnection is OleDbConnection ? "?" : "@valor");
					command.ExecuteNonQuery();
				}
			} finally {
				if (closeAfterExecute) {
					CloseConnection();
				}
			}
		}
		/// <summary>
		/// Maps T through GetTypeName with no auto counter, so a plain column is added.
		/// </summary>
		public int UpdateDatabaseAdicionaCampo<T>(string tabela, string campo, int tamanho) {
			return UpdateDatabaseAdicionaCampo(tabela, campo, tamanho, typeof(T), false, null);
		}
		/// <summary>
		/// Size 0, which for strings becomes VARCHAR(50).
		/// </summary>
		public int UpdateDatabaseAdicionaCampo<T>(string tabela, string campo) {
			return this.UpdateDatabaseAdicionaCampo<T>(tabela, campo, 0);
		}
		/// <summary>
		/// Adds the column only when the Columns schema lookup does not find it, returning -1 if it
		/// exists. With autocontador it adds an auto-numbered key column and then a primary key
		/// constraint whose default name comes from the table's second underscore-separated part or
		/// from the column: "Tab_Cliente" gives "Id_Cliente", while "Clientes" with column "Codigo"
		/// gives "Id_Codigo". The constraint command's result is discarded.
		/// </summary>
		public int UpdateDatabaseAdicionaCampo(string tabela, string campo, int tamanho, Type tipo, bool autocontador, string nomeIndice = null) {
			int retorno = -1;
			using (DataTable dtColuna = GetSchema("Columns", new string[] { null, null, tabela, campo })) {
				// The restrictions include the column name, so any row means the column exists; a
				// failed schema query returns an empty table, so the ALTER is still attempted.
				if (dtColuna.Rows.Count > 0) {
					return retorno;
				}
				if (autocontador) {
					retorno = ExecuteNonQuery(String.Format("ALTER TABLE {0} ADD {1}", tabela, GetPrimaryKey(campo, DbCampoChaves.Simples, typeof(int), -1)));
					if (String.IsNullOrEmpty(nomeIndice)) {
						if (tabela.Contains("_")) {
							nomeIndice = String.Format("Id_{0}", tabela.Split('_')[1]);
						} else {
							nomeIndice = String.Format("Id_{0}", campo);
						}
					}
					ExecuteNonQuery(String.Format("ALTER TABLE {0} ADD CONSTRAINT {1} PRIMARY KEY ({2})", tabela, nomeIndice, campo));
				} else {
					retorno = ExecuteNonQuery(String.Format("ALTER TABLE {0} ADD {1} {2}", tabela, campo, GetTypeName(tipo, tamanho)));
				}
			}
			return retorno;
		}
		/// <summary>
		/// Changes the column to a text type of the given size (TEXTO_MAXIMO for unbounded) and
		/// reports only success or failure.
		/// </summary>
		public bool UpdateDatabaseAumentaCampoTexto(string tabela, string campo, int tamanho) {
			return ExecuteNonQueryResult(String.Format("ALTER TABLE {0} ALTER COLUMN {1} {2}", tabela, campo, GetTypeName(typeof(string), tamanho))).Sucesso;
		}

		public string GetTypeName<T>(int tamanho) {
			return GetTypeName(typeof(T), tamanho);
		}
		/// <summary>
		/// Dispatches on the engine; the two mappings differ only for unbounded text.
		/// </summary>
		public string GetTypeName(Type tipo, int tamanho) {
			if (Tipo == Tipos.Access) {
				return GetTypeNameOleDb(tipo, tamanho);
			} else {
				return GetTypeNameSql(tipo, tamanho);
			}
		}
		/// <summary>
		/// Maps a CLR type, unwrapping Nullable&lt;T&gt;, to a column type name with surrounding
		/// spaces; types not listed, such as short or float, return null. A nonzero size on
		/// DateTime selects DATE instead of DATETIME. For strings, -1 or 0 becomes 50, so
		/// GetTypeName&lt;string&gt;(0) gives " VARCHAR(50) ", and TEXTO_MAXIMO returns LONGTEXT
		/// without spaces.
		/// </summary>
		private string GetTypeNameOleDb(Type tipo, int tamanho) {
			string newType = null;

			if (Nullable.GetUnderlyingType(tipo) != null) {
				tipo = Nullable.GetUnderlyingType(tipo);
			}
			if (tipo.Equals(typeof(bool))) {
				newType = " BIT ";
			} else if (tipo.Equals(typeof(int)) || tipo.Equals((typeof(Enum))) || tipo.IsSubclassOf(typeof(Enum))) {
				newType = " INT ";
			} else if (tipo.Equals(typeof(Int64))) {
				newType = " LONG ";
			} else if (tipo.Equals(typeof(DateTime))) {
				if (tamanho == 0) {
					newType = " DATETIME ";
				} else {
					newType = " DATE ";
				}
			} else if (tipo.Equals(typeof(decimal))) {
				newType = " NUMERIC ";
			} else if (tipo.Equals(typeof(double))) {
				newType = " DOUBLE ";
			} else if (tipo.Equals(typeof(string))) {
				if (tamanho == DbSql.TEXTO_MAXIMO) {
					return "LONGTEXT";
				} else {
					if (tamanho == DbSql.TEXTO_VAZIO || tamanho == 0) { tamanho = 50; }
					newType = String.Format(" VARCHAR({0}) ", tamanho);
				}
			}
			return newType;
		}
		/// <summary>
		/// Returns a key column definition: a string key uses the type mapping with the given size;
		/// otherwise Simples becomes an auto-increment column and Calculada a plain INT whose
		/// values getInsertCommand fills from GetProximoID. On Access no PRIMARY KEY clause is
		/// added here (UpdateDatabaseAdicionaCampo adds a constraint afterwards); on SQL Server it
		/// is inline. Any other key kind returns null.
		/// </summary>
		public string GetPrimaryKey(string campo, DbCampoChaves tipo, Type type = null, int tamanho = -1) {
			string ret = null;
			if (Tipo == Tipos.Access) {
				if (type != null && type == typeof(string)) {
					ret = String.Format("{0} {1}", campo, GetTypeNameOleDb(type, tamanho));
				} else if (tipo == DbCampoChaves.Simples) {
					ret = String.Format("{0} AUTOINCREMENT(1, 1)", campo);
				} else if (tipo == DbCampoChaves.Calculada) {
					ret = String.Format("{0} INT", campo);
				}
			} else {
				if (type != null && type == typeof(string)) {
					ret = String.Format("{0} {1}", campo, GetTypeNameSql(type, tamanho));
				} else if (tipo == DbCampoChaves.Simples) {
					ret = String.Format("{0} INT IDENTITY(1, 1) PRIMARY KEY", campo);
				} else if (tipo == DbCampoChaves.Calculada) {
					ret = String.Format("{0} INT PRIMARY KEY", campo);
				}
			}
			return ret;
		}
		/// <summary>
		/// Differs from the Access mapping only for unbounded text; every other type uses the same
		/// names.
		/// </summary>
		private string GetTypeNameSql(Type tipo, int tamanho) {
			if (tipo.Equals(typeof(string)) && tamanho == DbSql.TEXTO_MAXIMO) {
				return "NVARCHAR(MAX)";
			} else {
				return GetTypeNameOleDb(tipo, tamanho);
			}
		}

		/// <summary>
		/// Returns an empty DataTable shaped like the table, with the key, auto-increment and
		/// unique settings from FillSchema, by running a SELECT whose WHERE 1 = 2 never matches, so
		/// no rows are read. Any error yields a column-less table named after the table.
		/// </summary>
		public DataTable GetSchema(string tableName) {
			bool closeAfterExecute = false;
			DataTable dt = null;
			try {
				if (!this.IsConnectionOpen) {
					closeAfterExecute = true;
					OpenConnection();
				}
				dt = new DataTable(tableName);
				string sql = String.Format("SELECT * FROM {0} WHERE 1 = 2", tableName);
				IDbCommand command = fConnection.CreateCommand();
				command.Transaction = this.fTransaction;
				command.CommandText = sql;
				// The adapter must match the provider, so the command is cast to the concrete
				// OleDb or Sql command.
				if (fConnection is OleDbConnection) {
					using (OleDbDataAdapter Da = new OleDbDataAdapter((OleDbCommand)command)) {
						Da.FillSchema(dt, SchemaType.Mapped);
					}
				} else {
					using (SqlDataAdapter Da = new SqlDataAdapter((SqlCommand)command)) {
						Da.FillSchema(dt, SchemaType.Mapped);
					}
				}
			} catch (Exception) {
				dt = new DataTable(tableName);
			} finally {
				if (closeAfterExecute) {
					CloseConnection();
				}
			}
			return dt;
		}

		/// <summary>
		/// Wraps the provider's schema-collection lookup; errors give an empty table, which callers
		/// read as "nothing found".
		/// </summary>
		private DataTable GetSchema(string collectionName, string[] restrictionValue) {
			bool closeAfterExecute = false;
			DataTable dt = null;
			try {
				if (!this.IsConnectionOpen) {
					closeAfterExecute = true;
					OpenConnection();
				}
				if (fConnection is OleDbConnection) {
					dt = ((OleDbConnection)fConnection).GetSchema(collectionName, restrictionValue);
				} else {
					dt = ((SqlConnection)fConnection).GetSchema(collectionName, restrictionValue);
				}
			} catch (Exception) {
				dt = new DataTable();
			} finally {
				if (closeAfterExecute) {
					CloseConnection();
				}
			}
			return dt;
		}

		/// <summary>
		/// Restricts the Tables collection to user tables with the provider's type value ('Table'
		/// for Access, 'BASE TABLE' for SQL Server) and upper-cases the names.
		/// </summary>
		public string[] GetListaTables() {
			DataTable dt = this.GetSchema("Tables", new String[] { null, null, null, Tipo == Tipos.Access ? "Table" : "BASE TABLE" });
			List<string> listTables = new List<string>();
			foreach (DataRow row in dt.Rows) {
				listTables.Add(row["TABLE_NAME"].ToString().ToUpper());
			}
			return listTables.ToArray();
		}
		/// <summary>
		/// Names of the indexes that contain the given column, filtered from GetListaIndices by
		/// COLUMN_NAME.
		/// </summary>
		public string[] GetListaIndices(string tableName, string campo) {
			List<string> indices = new List<string>();
			DataRow[] rows = GetListaIndices(tableName).Select(string.Format("COLUMN_NAME = '{0}'", campo));
			foreach (DataRow row in rows) {
				indices.Add(row["INDEX_NAME"].ToString());
			}
			return indices.ToArray();
		}
		/// <summary>
		/// The table name goes in the fifth restriction of the Indexes collection; on error an
		/// empty table named after the table is returned.
		/// </summary>
		public DataTable GetListaIndices(string tableName) {
			bool closeAfterExecute = false;
			DataTable dt = null;
			try {
				if (!this.IsConnectionOpen) {
					closeAfterExecute = true;
					OpenConnection();
				}
				if (fConnection is OleDbConnection) {
					dt = ((OleDbConnection)fConnection).GetSchema("INDEXES", new String[] { null, null, null, null, tableName });
				} else {
					dt = ((SqlConnection)fConnection).GetSchema("INDEXES", new String[] { null, null, null, null, tableName });
				}
			} catch (Exception e) {
				e.ToString();
				dt = new DataTable(tableName);
			} finally {
				if (closeAfterExecute) {
					CloseConnection();
				}
			}
			return dt;
		}

		/// <summary>
		/// Needs fConnection to exist already; callers open it first. The command carries the
		/// current transaction.
		/// </summary>
		private IDbDataAdapter GetDataAdapter(string sql) {
			IDbCommand command = fConnection.CreateCommand();
			command.Transaction = this.fTransaction;
			command.CommandText = sql;
			if (fConnection is OleDbConnection) {
				return new OleDbDataAdapter((OleDbCommand)command);
			} else {
				return new SqlDataAdapter((SqlCommand)command);
			}
		}
		/// <summary>
		/// Runs a query into a DataTable. Without a table it fills a fresh DataSet through the
		/// provider's adapter and returns its first table, or an empty one when the query produced
		/// none; with a table it loads the reader into that caller-owned table via DataTable.Load.
		/// The command timeout is raised to five times its value, so the usual 30 s becomes 150 s.
		/// Errors set Sucesso false, Codigo "ERRO-FillResult" and the full exception text.
		/// </summary>
		public ItemResult<DataTable> FillResult(string commandText, DataTable table = null) {
			ItemResult<DataTable> retorno = new ItemResult<DataTable>();
			retorno.Sucesso = true;
			bool closeAfterExecute = false;
			DataSet dataSet = null;
			try {
				if (!this.IsConnectionOpen) {
					closeAfterExecute = true;
					OpenConnection();
				}
				if (table == null) {
					IDbDataAdapter adapter = GetDataAdapter(commandText);
					// An adapter built from a command has only a SelectCommand, so the Insert and
					// Update checks find null.
					if (adapter.SelectCommand != null) {
						adapter.SelectCommand.Transaction = this.fTransaction;
					}
					if (adapter.InsertCommand != null) {
						adapter.InsertCommand.Transaction = this.fTransaction;
					}
					if (adapter.UpdateCommand != null) {
						adapter.UpdateCommand.Transaction = this.fTransaction;
					}
					if (adapter.SelectCommand != null) {
						adapter.SelectCommand.CommandTimeout = adapter.SelectCommand.CommandTimeout * 5;
					}
					dataSet = new DataSet();
					adapter.Fill(dataSet);
				} else {
					IDbCommand command = fConnection.CreateCommand();
					command.Transaction = this.fTransaction;
					command.CommandText = commandText;
					command.CommandTimeout = command.CommandTimeout * 5;
					retorno.Dados = table;
					using (IDataReader dr = command.ExecuteReader()) {
						retorno.Dados.Load(dr);
					}
				}
			} catch (Exception e) {
				retorno.Sucesso = false;
				retorno.Codigo = "ERRO-FillResult";
				retorno.Mensagem = e.ToString();
			} finally {
				if (closeAfterExecute) {
					CloseConnection();
				}
			}
			// Runs after the finally, and only on success, so dataSet is the one Fill completed.
			if (retorno.Sucesso && table == null) {
				if (dataSet.Tables.Count > 0) {
					retorno.Dados = dataSet.Tables[0];
				} else {
					retorno.Dados = new DataTable();
				}
			}
			return retorno;
		}
		/// <summary>
		/// Drops the error details; the caller sees only Dados.
		/// </summary>
		public DataTable Fill(string commandText) {
			return this.FillResult(commandText).Dados;
		}
		/// <summary>
		/// With a table it loads straight into that table at the default timeout and returns null
		/// on any error; without one it defers to FillResult.
		/// </summary>
		public DataTable Fill(string commandText, DataTable table = null) {
			if (table == null) {
				return Fill(commandText);
			} else {
				bool closeAfterExecute = false;
				try {
					if (!this.IsConnectionOpen) {
						closeAfterExecute = true;
						OpenConnection();
					}
					IDbCommand command = fConnection.CreateCommand();
					command.Transaction = this.fTransaction;
					command.CommandText = commandText;
					using (IDataReader dr = command.ExecuteReader()) {
						table.Load(dr);
					}
				} catch (Exception) {
					table = null;
				} finally {
					if (closeAfterExecute) {
						CloseConnection();
					}
				}
				return table;
			}
		}

		/// <summary>
		/// Deletes every row and ignores any error; opening here keeps the connection open across
		/// the inner ExecuteNonQuery, so it does not open and close its own.
		/// </summary>
		public void DeleteAllFrom(string tableName) {
			bool closeAfterExecute = false;
			try {
				if (!this.IsConnectionOpen) {
					closeAfterExecute = true;
					OpenConnection();
				}
				ExecuteNonQuery(this.getDeleteAllFrom(tableName));
			} catch (Exception) { } finally {
				if (closeAfterExecute) {
					CloseConnection();
				}
			}
		}
		/// <summary>
		/// Schema models keyed by lower-cased table name, filled once per table by GetModel and
		/// disposed in Dispose; a schema change after the first lookup is not seen by this
		/// instance.
		/// </summary>
		private Dictionary<string, DataTable> fModels = new Dictionary<string, DataTable>();
		/// <summary>
		/// A failed schema read caches its empty table too, so later calls for that table reuse it.
		/// </summary>
		private DataTable GetModel(string tableName) {
			if (!fModels.ContainsKey(tableName.ToLower())) {
				fModels.Add(tableName.ToLower(), GetSchema(tableName));
			}
			return fModels[tableName.ToLower()];
		}
		/// <summary>
		/// Saves one row by choosing INSERT or UPDATE from the cached schema and the row's unique
		/// fields, runs it, then reads identity values back. The key column is the auto-increment
		/// primary key column, else the first primary key column, else the first unique column.
		/// Returns false when a command fails or throws, true otherwise.
		/// </summary>
		public bool Update(DbSqlRow row, bool insert = true) {
			DataTable model = GetModel(row.TableName);
			DataColumn autoIncrementColumn = null;
			string[] primaryKeyNames = Array.ConvertAll<DataColumn, string>(model.PrimaryKey, f => f.ColumnName);
			if (model.PrimaryKey.Length > 0) {
				autoIncrementColumn = model.PrimaryKey.FirstOrDefault(f => f.AutoIncrement);
				if (autoIncrementColumn == null) {
					autoIncrementColumn = model.PrimaryKey[0];
				}
			} else {
				foreach (DataColumn column in model.Columns) {
					if (column.Unique) {
						autoIncrementColumn = column;
						break;
					}
				}
			}
			// Only the first field flagged Complementar is filled with the unit-prefixed counter
			// after an insert.
			DbSqlField fieldComplementar = row.Fields.Where(field => field.Complementar).FirstOrDefault();
			// Built from the row and the model; its Fields, HasValue, AutoIncrement and
			// ArrayFieldName drive the choice below.
			DbUniqueFields uniqueFields = new DbUniqueFields(row, model);
			string sql = null;
			// Set on the insert paths so the complementary counter is written only for newly
			// created rows.
			bool usedContadorComplementar = false;

			if (uniqueFields.Fields.Count > 0) {
				// When the unique fields carry values, a row that already has them is updated with
				// those fields in the WHERE, otherwise the row is inserted; a Single row instead
				// is updated whenever the table has any row.
				if (uniqueFields.HasValue()) {
					if (uniqueFields.AutoIncrement) {
						if (!ExisteValor(row.TableName, uniqueFields)) {
							sql = getInsertCommand(row);
							usedContadorComplementar = true;
						} else {
							sql = getUpdateCommand(row, uniqueFields.ArrayFieldName);
							usedContadorComplementar = false;
						}
					} else if (row.Single) {
						if (ExisteRegistros(row.TableName)) {
							sql = getUpdateCommand(row);
							usedContadorComplementar = false;
						} else {
							sql = getInsertCommand(row);
							usedContadorComplementar = true;
						}
					} else {
						if (!ExisteValor(row.TableName, uniqueFields)) {
							sql = getInsertCommand(row);
							usedContadorComplementar = true;
						} else {
							sql = getUpdateCommand(row, uniqueFields.ArrayFieldName);
							usedContadorComplementar = false;
						}
					}
				} else if (autoIncrementColumn.AutoIncrement) {
					sql = getInsertCommand(row, autoIncrementColumn.ColumnName);
					usedContadorComplementar = true;
				} else if (insert) {
					sql = getInsertCommand(row);
				} else {
					sql = getUpdateCommand(row, primaryKeyNames);
				}
			} else if (autoIncrementColumn != null) {
				sql = getInsertCommand(row);
				usedContadorComplementar = true;
			} else if (row.Single) {
				if (!ExisteRegistros(row.TableName)) {
					sql = getInsertCommand(row);
					usedContadorComplementar = true;
				} else {
					sql = getUpdateCommand(row);
				}
			} else if (insert) {
				sql = getInsertCommand(row);
				usedContadorComplementar = true;
			} else {
				sql = getUpdateCommand(row);
			}

			if (sql != null) {
				bool closeAfterExecute = false;
				try {
					// Opening here keeps one connection across the write and the identity read,
					// because @@IDENTITY is per connection and would be lost if
					// ExecuteNonQueryResult opened and closed its own.
					if (!this.IsConnectionOpen) {
						closeAfterExecute = true;
						OpenConnection();
					}
					if (!ExecuteNonQueryResult(sql).Sucesso) {
						return false;
					}
					// After the write, each unique auto-increment field without a value receives
					// the identity just generated; on an insert with a complementary field, that
					// field is set to GetContadorComplementar(id) by a second UPDATE, so unit 2
					// and identity 15 store 2000015.
					for (int f = 0; f < uniqueFields.Fields.Count; f++) {
						DbSqlField field = uniqueFields.Fields[f];
						if (!field.HasValue() && field.AutoIncrement) {
							object output = ExecuteScalar(getCurrentIdentity(row.TableName));
							if (output != null && output != DBNull.Value) {
								field.Value = Convert.ToUInt32(output);
							}
							if (usedContadorComplementar && fieldComplementar != null) {
								fieldComplementar.Value = GetContadorComplementar(Convert.ToInt32(field.Value));
								// The counter and key are written with their default string forms
								// rather than through getValue.
								sql = String.Format("UPDATE {0} SET {1} = {2} WHERE {3} = {4}", row.TableName, fieldComplementar.FieldName, fieldComplementar.Value, field.FieldName, field.Value);
								if (!ExecuteNonQueryResult(sql).Sucesso) {
									return false;
								}
							}
						}
					}
				} catch (Exception) {
					return false;
				} finally {
					if (closeAfterExecute) {
						CloseConnection();
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Checks for a row holding the field's value as formatted by getValue; no row gives null
		/// and so false.
		/// </summary>
		private bool ExisteValor(string tableName, DbSqlField uniqueField) {
			string sql = string.Format("SELECT 1 FROM {0} WHERE {1} = {2}", tableName, uniqueField.FieldName, getValue(uniqueField.Value, uniqueField.DataType));
			object result = ExecuteScalar(sql);
			return (result != null && result != DBNull.Value && Convert.ToInt32(result) > 0);
		}
		/// <summary>
		/// Same check with every unique field joined by AND, e.g. SELECT 1 FROM T WHERE A = 1 AND B
		/// = 'x'.
		/// </summary>
		private bool ExisteValor(string tableName, DbUniqueFields unique) {
			List<string> uniqueValues = new List<string>();
			foreach (DbSqlField item in unique.Fields) {
				uniqueValues.Add(string.Format("{0} = {1}", item.FieldName, getValue(item.Value, item.DataType)));
			}
			string sql = string.Format("SELECT 1 FROM {0} WHERE {1}", tableName, string.Join(" AND ", uniqueValues.ToArray()));
			object result = ExecuteScalar(sql);
			return (result != null && result != DBNull.Value && Convert.ToInt32(result) > 0);
		}
		/// <summary>
		/// Builds the INSERT with literal values from getValue, skipping the field named excludeID
		/// (compared case-insensitively; a null excludeID skips nothing). A Calculada key field
		/// gets its value from GetProximoID here, which also writes it back to the row, at the cost
		/// of one MAX query per such field.
		/// </summary>
		internal string getInsertCommand(DbSqlRow row, string excludeID = null) {
			string sql = "INSERT INTO {0} ({1}) VALUES ({2});";
			List<string> listFieldName = new List<string>();
			List<string> listFieldValue = new List<string>();
			foreach (DbSqlField item in row.Fields) {
				if (String.Compare(item.FieldName, excludeID, true) != 0) {
					if (item.Chave == DbCampoChaves.Calculada) {
						item.Value = this.GetProximoID(row.TableName, item.FieldName);
					}
					listFieldName.Add(item.FieldName);
					listFieldValue.Add(getValue(item.Value, item.DataType));
				}
			}
			sql = String.Format(sql, row.TableName, String.Join(", ", listFieldName.ToArray()), String.Join(", ", listFieldValue.ToArray()));
			return sql;
		}
		/// <summary>
		/// A null or empty key produces an UPDATE without WHERE.
		/// </summary>
		private string getUpdateCommand(DbSqlRow row, string fieldKeyID = null) {
			if (string.IsNullOrEmpty(fieldKeyID)) {
				return getUpdateCommand(row, new string[] { });
			} else {
				return getUpdateCommand(row, new string[] { fieldKeyID });
			}
		}
		/// <summary>
		/// Builds SET pairs for every field not used as a key, then a WHERE joining key = value
		/// pairs by AND. Key names are upper-cased before both the row lookup and the comparison,
		/// so with key "Id" on a row Id = 5, Nome = 'A' the result is "UPDATE T SET Nome = 'A'
		/// WHERE ID = 5 ".
		/// </summary>
		internal string getUpdateCommand(DbSqlRow row, string[] fieldKeyIDs) {
			string sql = "UPDATE {0} SET {1}";
			string where = String.Empty;
			List<string> listFieldUpdGetWhereVal = new List<string>();
			if (fieldKeyIDs == null) {
				fieldKeyIDs = new String[] { };
			}
			fieldKeyIDs = Array.ConvertAll<string, string>(fieldKeyIDs, f => f.ToUpper());
			if (fieldKeyIDs != null && fieldKeyIDs.Length > 0) {
				List<string> whereList = new List<string>();
				foreach (string fieldName in fieldKeyIDs) {
					whereList.Add(String.Format("{0} = {1}", fieldName, getValue(row[fieldName].Value, row[fieldName].DataType)));
				}
				where = String.Format(" WHERE {0} ", String.Join(" AND ", whereList.ToArray()));
			}
			foreach (DbSqlField item in row.Fields) {
				if (!fieldKeyIDs.Contains(item.FieldName.ToUpper())) {
					listFieldUpdGetWhereVal.Add(String.Format("{0} = {1}", item.FieldName, getValue(item.Value, item.DataType)));
				}
			}
			sql = String.Format(sql, row.TableName, String.Join(", ", listFieldUpdGetWhereVal.ToArray())) + where;
			return sql;
		}
		internal string getCurrentIdentity(string tableName) {
			if (Tipo == Tipos.Access) {
				return String.Format("SELECT @@identity FROM {0}", tableName);
			} else {
				return "SELECT @@IDENTITY";
			}
		}
		/// <summary>
		/// Turns a value into a SQL literal by its declared type: enums as their integer, integers
		/// as they are, decimals with the culture's comma swapped for a point (so "1,5" becomes
		/// 1.5), strings quoted with inner apostrophes doubled, dates in the engine's literal form
		/// and booleans as True/False or 1/0. Null, DBNull, unparsable dates and uncovered types
		/// give NULL.
		/// </summary>
		private string getValue(object value, Type dataType) {
			Type underlyingType = Nullable.GetUnderlyingType(dataType);
			if (underlyingType != null) {
				dataType = underlyingType;
			}
			string retorno = "NULL";
			if (value == null || value == DBNull.Value) {
				retorno = "NULL";
			} else {
				string dateFormat;
				string dateTimeFormat;
				if (dataType.IsSubclassOf(typeof(Enum))) {
					retorno = Convert.ToInt32(value).ToString();
				} else if (dataType == typeof(short) || dataType == typeof(int) || dataType == typeof(Int64) || dataType == typeof(UInt32) || dataType == typeof(UInt64)) {
					retorno = value.ToString();
				} else if (dataType == typeof(decimal) || dataType == typeof(float) || dataType == typeof(double)) {
					retorno = value.ToString().Replace(",", ".");
				} else if (dataType == typeof(string)) {
					retorno = String.Format("'{0}'", value.ToString().Replace("'", "''"));
				} else if (dataType == typeof(DateTime)) {
					if (Tipo == Tipos.Access) {
						// Access takes #-delimited date literals; SQL Server takes a quoted
						// unseparated yyyyMMdd form, which it reads the same under any language
						// setting.
						dateFormat = "{0:#yyyy/MM/dd#}";
						dateTimeFormat = "{0:#yyyy/MM/dd HH:mm:ss#}";
					} else {
						dateFormat = "'{0:yyyyMMdd}'";
						dateTimeFormat = "'{0:yyyyMMdd HH:mm:ss}'";
					}
					if (value is DateTime) {
						DateTime dateValue = (DateTime)value;
						TimeSpan time = dateValue.TimeOfDay;
						// A value at exactly midnight uses the date-only format; any other time
						// adds HH:mm:ss.
						if (time.Ticks == 0) {
							retorno = String.Format(dateFormat, dateValue);
						} else {
							retorno = String.Format(dateTimeFormat, dateValue);
						}
					} else {
						// A value that is not a DateTime is parsed with the current culture.
						DateTime data = new DateTime(0);
						if (DateTime.TryParse(value.ToString(), out data)) {
							if (data.TimeOfDay.Ticks == 0) {
								retorno = String.Format(dateFormat, data);
							} else {
								retorno = String.Format(dateTimeFormat, data);
							}
						} else {
							retorno = "NULL";
						}
					}

				} else if (value is Boolean) {
					if (Tipo == Tipos.Access) {
						retorno = ((Boolean)value == true ? "True" : "False");
					} else {
						retorno = ((Boolean)value == true ? "1" : "0");
					}
				} else {
					retorno = "NULL";
				}
			}
			return retorno;
		}
		/// <summary>
		/// Engine chosen at construction; every Con_ helper and several builders branch on it.
		/// </summary>
		private Tipos fTipo;
		public Tipos Tipo {
			get { return fTipo; }
		}

		/// <summary>
		/// Access accepts DELETE * FROM; SQL Server takes plain DELETE FROM.
		/// </summary>
		private string getDeleteAllFrom(string tableName) {
			if (Tipo == Tipos.Access) {
				return String.Format("DELETE * FROM {0}", tableName);
			} else {
				return String.Format("DELETE FROM {0}", tableName);
			}
		}

		/// <summary>
		/// Con_IIf("a &gt; 0", "1", "0") gives " IIF(a &gt; 0, 1, 0 ) " on Access and " (CASE WHEN
		/// a &gt; 0 THEN 1 ELSE 0 END)" on SQL Server; naoFinalizar leaves off the closing ")" or "
		/// END)", so the caller must close the expression.
		/// </summary>
		public string Con_IIf(string expressao, string parteVerdadeira, string parteFalsa, bool naoFinalizar = false) {
			if (Tipo == Tipos.Access) {
				return String.Format(" IIF({0}, {1}, {2} {3} ", expressao, parteVerdadeira, parteFalsa, naoFinalizar ? "" : ")");
			} else {
				return String.Format(" (CASE WHEN {0} THEN {1} ELSE {2}{3}", expressao, parteVerdadeira, parteFalsa, naoFinalizar ? "" : " END)");
			}
		}
		/// <summary>
		/// Current date-and-time function of each engine.
		/// </summary>
		public string Con_Now() {
			if (Tipo == Tipos.Access) {
				return " Now() ";
			} else {
				return " GetDate() ";
			}
		}
		/// <summary>
		/// Quotes text after removing every apostrophe, unlike getValue, which doubles them: O'Neil
		/// becomes 'ONeil'; null becomes ''.
		/// </summary>
		public string Con_Texto(string texto) {
			if (texto == null) { texto = String.Empty; }
			return String.Format("'{0}'", texto.Replace("'", ""));
		}
		/// <summary>
		/// The decimal comma of the current culture is replaced by a point; the int and Int64
		/// overloads never contain a comma in their default format.
		/// </summary>
		public string Con_Valor(decimal valor) {
			return valor.ToString().Replace(",", ".");
		}
		public string Con_Valor(float valor) {
			return valor.ToString().Replace(",", ".");
		}
		public string Con_Valor(double valor) {
			return valor.ToString().Replace(",", ".");
		}
		public string Con_Valor(int valor) {
			return valor.ToString().Replace(",", ".");
		}
		public string Con_Valor(Int64 valor) {
			return valor.ToString().Replace(",", ".");
		}
		/// <summary>
		/// Trims both sides: Access Trim versus nested LTrim and RTrim.
		/// </summary>
		public string Con_Trim(string texto) {
			if (Tipo == Tipos.Access) {
				return String.Format(" Trim({0})", texto);
			} else {
				return String.Format(" LTrim(RTrim({0}))", texto);
			}
		}
		/// <summary>
		/// Access uses the ISNULL function, SQL Server the IS NULL predicate; opNot puts NOT before
		/// either.
		/// </summary>
		public string Con_IsNull(string expressao, bool opNot = false) {
			if (Tipo == Tipos.Access) {
				return String.Format(" {0}ISNULL({1})", opNot ? " NOT " : "", expressao);
			} else {
				return String.Format(" {0} {1} IS NULL", opNot ? " NOT " : "", expressao);
			}
		}
		/// <summary>
		/// Boolean literal with a trailing space: TRUE/FALSE on Access, 1/0 on SQL Server.
		/// </summary>
		public string Con_Boolean(bool value) {
			if (Tipo == Tipos.Access) {
				return (value ? "TRUE" : "FALSE") + " ";
			} else {
				return (value ? "1" : "0") + " ";
			}
		}
		/// <summary>
		/// NZ on Access, COALESCE on SQL Server, with " AS alias" appended when an alias is given.
		/// </summary>
		public string Con_COALESCE(string valorExpressao, string nullExpressao, string alias = null) {
			if (Tipo == Tipos.Access) {
				return string.Format("NZ({0}, {1})", valorExpressao, nullExpressao) + (String.IsNullOrEmpty(alias) ? String.Empty : " AS " + alias);
			} else {
				return string.Format("COALESCE({0}, {1})", valorExpressao, nullExpressao) + (String.IsNullOrEmpty(alias) ? String.Empty : " AS " + alias);
			}
		}
		/// <summary>
		/// as59 moves the date to 23:59:59 of the same day, which only shows when comHora is true
		/// because the date-only formats drop the time. Access receives the date as a number
		/// through CDBL(CVDATE(...)) over dd/MM/yyyy text; SQL Server receives a quoted yyyyMMdd
		/// literal.
		/// </summary>
		public string Con_DataHora(DateTime date, bool comHora = false, bool as59 = false) {
			if (as59) {
				date = date.Date.Add(new TimeSpan(23, 59, 59));
			}
			string formato;
			if (Tipo == Tipos.Access) {
				if (comHora)
					formato = "CDBL(CVDATE('{0:dd/MM/yyyy HH:mm:ss}'))";
				else
					formato = "CDBL(CVDATE('{0:dd/MM/yyyy}'))";
			} else {
				if (comHora)
					formato = "'{0:yyyyMMdd HH:mm:ss}'";
				else
					formato = "'{0:yyyyMMdd}'";
			}
			return string.Format(formato, date);
		}
		/// <summary>
		/// Same conversion applied to a column or expression; on SQL Server the expression passes
		/// through unchanged.
		/// </summary>
		public string Con_DataHora(string expressao) {
			if (Tipo == Tipos.Access) {
				return string.Format("CDBL(CVDATE({0}))", expressao);
			} else {
				return string.Format(" {0} ", expressao);
			}
		}
		/// <summary>
		/// Turns Access LIKE wildcards into SQL Server ones, '*' to '%' and '?' to '_', so 'AB*'
		/// becomes 'AB%'; Access keeps them, and null becomes empty.
		/// </summary>
		public string Con_CaracterEspecial(string expressao) {
			if (expressao == null) { expressao = String.Empty; }
			if (Tipo == Tipos.Access) {
				return expressao;
			} else {
				return expressao.Replace("*", "%").Replace("?", "_");
			}
		}
		/// <summary>
		/// Left-pads a number with zeros. On SQL Server, for a numeric expression with zeros = 4,
		/// the string '10000' is converted and added, so 7 gives 10007, and SUBSTRING from position
		/// 2 for 4 characters yields '0007'.
		/// </summary>
		public string Con_FormatZero(string expressao, int zeros) {
			if (Tipo == Tipos.Access) {
				return " FORMAT(" + expressao + ",'" + new String('0', zeros) + "') ";
			} else {
				return " SUBSTRING(CONVERT(VARCHAR,'1" + new String('0', zeros) + "' + " + expressao + "),2," + zeros.ToString() + ") ";
			}
		}
		/// <summary>
		/// Unit 2 and id 15 give 2000015, the same block GetProximoID searches; above unit 2147 the
		/// product exceeds the int range.
		/// </summary>
		public int GetContadorComplementar(int id) {
			return IdUnidadeAtual * DbSql.CONTADOR_COMPLEMENTAR + id;
		}
		/// <summary>
		/// Returns MAX + 1 of the column. With units enabled the search is limited to the current
		/// unit's block, so unit 3 searches 3000000 to 3999999 and starts at 3000001 when the block
		/// is empty; otherwise the whole column is used, starting at 1. The unit flag is read once
		/// from Tabela_Habilita and cached in UsaUN.
		/// </summary>
		public int GetProximoID(string tabela, string campo) {
			if (!UsaUN.HasValue) {
				// A missing row or NULL leaves the unit feature off.
				object alert = ExecuteScalar("SELECT Habilitado FROM Tabela_Habilita WHERE Codigo = 9025 AND Funcionario = 0");
				if (alert != null && alert != DBNull.Value) {
					UsaUN = Convert.ToBoolean(alert);
				} else {
					UsaUN = false;
				}
			}
			int ret = 0;
			if (UsaUN.Value) {
				// String concatenation equals unit * 1000000, matching CONTADOR_COMPLEMENTAR: unit
				// 12 gives 12000000 to 12999999.
				int minIdSession = Convert.ToInt32(this.IdUnidadeAtual.ToString() + "000000");
				int maxIdSession = Convert.ToInt32(this.IdUnidadeAtual.ToString() + "999999");
				string sqlProxId = string.Format("SELECT MAX({0}.{1}) AS Proximo FROM {0} WHERE {1} BETWEEN {2} AND {3}", tabela, campo, minIdSession, maxIdSession);
				object output = ExecuteScalar(sqlProxId);
				if (output != null && output != DBNull.Value) {
					ret = Convert.ToInt32(output) + 1;
				} else {
					ret = Convert.ToInt32(this.IdUnidadeAtual.ToString() + "000001");
				}
			} else {
				string sqlProxId = string.Format("SELECT MAX({0}.{1}) AS Proximo FROM {0}", tabela, campo);
				object output = ExecuteScalar(sqlProxId);
				if (output != null && output != DBNull.Value) {
					ret = Convert.ToInt32(output) + 1;
				} else {
					ret = 1;
				}
			}
			return ret;
		}

		/// <summary>
		/// Copies each property listed in origem.Infos to a destination property with the same name
		/// and exactly the same type, skipping any whose get or set throws; convertible but
		/// different types are skipped.
		/// </summary>
		public void CopiarValores(DbTabelaDef origem, object destino) {
			if (origem == null | destino == null) return;
			PropertyInfo[] infospDestino = destino.GetType().GetProperties();
			foreach (PropertyInfo info in origem.Infos) {
				PropertyInfo infoDestino = infospDestino.FirstOrDefault(f => f.Name == info.Name && f.PropertyType.Equals(info.PropertyType));
				if (infoDestino != null) {
					try {
						infoDestino.SetValue(destino, info.GetValue(origem, null), null);
					} catch (Exception) { }
				}
			}
		}
		/// <summary>
		/// Reverse direction: walks the target's Infos and pulls values from the source object's
		/// public properties.
		/// </summary>
		public void CopiarValores(object origem, DbTabelaDef destino) {
			if (origem == null | destino == null) return;
			PropertyInfo[] infosOrigem = origem.GetType().GetProperties();
			foreach (PropertyInfo infoDestino in destino.Infos) {
				PropertyInfo info = infosOrigem.FirstOrDefault(f => f.Name == infoDestino.Name && f.PropertyType.Equals(infoDestino.PropertyType));
				if (info != null) {
					try {
						infoDestino.SetValue(destino, info.GetValue(origem, null), null);
					} catch (Exception) { }
				}
			}
		}

		/// <summary>
		/// A failed query returns DBNull, whose ToString is empty, so a failure and a missing row
		/// both give "".
		/// </summary>
		public string GetVersao() {
			object v = ExecuteScalar("SELECT Versao FROM Tabela_Config");
			if (v == null) { v = String.Empty; }
			return v.ToString();
		}

		/// <summary>
		/// Static defaults used by the parameterless constructors.
		/// </summary>
		public static string SenhaPadrao = "CHANGE_ME";
		public static string ArquivoPadrao = "Garlavel.mdb";

		/// <summary>
		/// Raw Connect text of Tabela_Config from the first default-path instance; stays empty when
		/// that text is empty or could not be read.
		/// </summary>
		public static string SqlServer_string_inner_join_consultas = "";

		/// <summary>
		/// Opens the file through DAO by late-bound COM, trying DBEngine 3.6 then 3.5, and returns
		/// the Connect property of the Tabela_Config table definition, which DAO fills only for
		/// linked tables. Returns empty when DAO is not registered or the table is missing; errors
		/// from OpenDatabase itself propagate to the caller.
		/// </summary>
		public string GetTableConfigConnect(string arquivo, string senha) {
			string retorno = String.Empty;
			if (!String.IsNullOrEmpty(senha)) {
				// DAO takes the password in its connect argument as ";pwd=...".
				senha = ";pwd=" + senha;
			}
			Type t = null;
			try {
				t = System.Type.GetTypeFromProgID("DAO.DBEngine.36");
				if (t == null) {
					t = System.Type.GetTypeFromProgID("DAO.DBEngine.35");
				}
			} catch (Exception) { t = null; }
			if (t != null) {
				object oDBEngine = Activator.CreateInstance(t);
				object oDataBase = t.InvokeMember("OpenDatabase", BindingFlags.InvokeMethod, null, oDBEngine, new object[] { arquivo, false, false, senha });
				object oTableDefs = null;
				object oConnect = null;
				try {
					try {
						oTableDefs = oDataBase.GetType().InvokeMember("TableDefs", BindingFlags.GetProperty, null, oDataBase, new object[] { "Tabela_Config" });
					} catch (Exception) { oTableDefs = null; }
					if (oTableDefs != null) {
						oConnect = oTableDefs.GetType().InvokeMember("Connect", BindingFlags.GetProperty, null, oTableDefs, null);
						retorno = oConnect.ToString();
					}
				} catch (Exception) {
				} finally {
					// The database is closed even when the table lookup fails; the nulling only
					// drops references to the COM objects.
					try { oDataBase.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, oDataBase, null); } catch (Exception) { }
					oDBEngine = null;
					oDataBase = null;
					oTableDefs = null;
					oConnect = null;
					t = null;
				}
			}
			return retorno;
		}

		/// <summary>
		/// Also runs on finalization; after an explicit Dispose, CloseConnection and Clear leave
		/// nothing further for it to release.
		/// </summary>
		~DbSql() {
			Dispose();
		}
		/// <summary>
		/// Closes the connection and disposes every cached schema model.
		/// </summary>
		public void Dispose() {
			this.CloseConnection();
			foreach (DataTable dt in fModels.Values) {
				dt.Dispose();
			}
			fModels.Clear();
		}

		/// <summary>
		/// Starts a transaction unless one is active, returning false if so. It opens the
		/// connection when needed and records whether it did, so Commit or Rollback close only a
		/// connection Begin opened; meanwhile every helper finds the connection open and leaves it
		/// open.
		/// </summary>
		public bool Begin() {
			if (!inTransaction) {
				inTransaction = true;
				if (this.fConnection == null) {
					this.OpenConnection();
					this.fOpenConnectionInTransaction = true;
                } else if (this.fConnection.State == ConnectionState.Closed) {
					this.fOpenConnectionInTransaction = true;
					this.fConnection.Open();
				} else {
					this.fOpenConnectionInTransaction = false;
				}
				this.fTransaction = this.fConnection.BeginTransaction();
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// Commits and disposes the transaction, returning false if Commit throws; with no active
		/// transaction it returns true and does nothing.
		/// </summary>
		public bool Commit() {
			var success = true;
			if (this.inTransaction) {
				inTransaction = false;
				try {
					this.fTransaction.Commit();
				} catch (Exception) {
					success = false;
				} finally {
					this.fTransaction.Dispose();
					this.fTransaction = null;
				}
				if (this.fOpenConnectionInTransaction) {
					this.CloseConnection();
				}
			}
			return success;
		}
		/// <summary>
		/// Rolls back, ignoring any rollback error, then disposes the transaction and closes the
		/// connection if Begin opened it.
		/// </summary>
		public void Rollback() {
			if (this.inTransaction) {
				try {
					this.inTransaction = false;
					this.fTransaction.Rollback();
				} catch (Exception) {
				} finally {
					this.fTransaction.Dispose();
					this.fTransaction = null;
				}
				if (this.fOpenConnectionInTransaction) {
					this.CloseConnection();
				}
			}
		}

		private IDbTransaction fTransaction;
		/// <summary>
		/// True when Begin opened the connection itself.
		/// </summary>
		private bool fOpenConnectionInTransaction;

		/// <summary>
		/// Cached answer; stays null when the file is named GARLAVEL but PDO.MDB is absent, so that
		/// case is checked again on each call.
		/// </summary>
		private Nullable<bool> fPossuiPDO = null;
		/// <summary>
		/// True only when the database file is named GARLAVEL (any extension, any case) and PDO.MDB
		/// sits in the same folder.
		/// </summary>
		public bool PossuiPDO() {
			if (!fPossuiPDO.HasValue) {
				if (Path.GetFileNameWithoutExtension(this.DbArquivo).ToUpper() == "GARLAVEL") {
					if (File.Exists(Path.Combine(Path.GetDirectoryName(DbArquivo), "PDO.MDB"))) {
						fPossuiPDO = true;
					}
				} else {
					fPossuiPDO = false;
				}
			}
			return fPossuiPDO.GetValueOrDefault();
		}

		/// <summary>
		/// Substring starting at a 1-based position in both dialects.
		/// </summary>
		public string Con_Mid(string expressao, int start, int length) {
			if (Tipo == Tipos.Access) {
				return string.Format(" MID({0}, {1}, {2})", expressao, start, length);
			} else {
				return string.Format(" SUBSTRING({0}, {1}, {2})", expressao, start, length);
			}
		}
		/// <summary>
		/// Difference from vData1 to vData2 in days, months or years in each dialect's DATEDIFF
		/// syntax; an unlisted kind returns an empty string.
		/// </summary>
		public string Con_DateDiff(TipoDiferenca vTipoDiferenca, string vData1, string vData2) {
			string Res = "";
			if (Tipo == Tipos.Access) {
				switch (vTipoDiferenca) {
					case TipoDiferenca.Dif_Dia:
						Res = " DATEDIFF('D'," + vData1 + "," + vData2 + ") ";
						break;
					case TipoDiferenca.Dif_Mes:
						Res = " DATEDIFF('M'," + vData1 + "," + vData2 + ") ";
						break;
					case TipoDiferenca.Dif_Ano:
						Res = " DATEDIFF('YYYY'," + vData1 + "," + vData2 + ") ";
						break;
				}
			} else {
				switch (vTipoDiferenca) {
					case TipoDiferenca.Dif_Dia:
						Res = " DATEDIFF(DAY," + vData1 + "," + vData2 + ") ";
						break;
					case TipoDiferenca.Dif_Mes:
						Res = " DATEDIFF(MONTH," + vData1 + "," + vData2 + ") ";
						break;
					case TipoDiferenca.Dif_Ano:
						Res = " DATEDIFF(YEAR," + vData1 + "," + vData2 + ") ";
						break;
				}
			}

			return Res;
		}

		/// <summary>
		/// Formats a date, time or number expression for display or grouping; unlisted formats
		/// return the expression unchanged. Result types can differ between dialects: Data_dia and
		/// Data_Mes give numbers from DATEPART on SQL Server but zero-padded text from FORMAT on
		/// Access.
		/// </summary>
		public string Con_Format(string expressao, Formatos formato) {
			string Resultado = expressao;
			if (Tipo == Tipos.Access) {
				switch (formato) {
					case Formatos.Data_dia:
						Resultado = " FORMAT(" + expressao + ",'DD') ";
						break;
					case Formatos.Data_DiaSemana:
						Resultado = " FORMAT(" + expressao + ",'W') ";
						break;
					case Formatos.Data_Semana:
						Resultado = " FORMAT(" + expressao + ",'WW') ";
						break;
					case Formatos.Data_Mes:
						Resultado = " FORMAT(" + expressao + ",'MM') ";
						break;
					case Formatos.Data_MesDia:
						Resultado = " FORMAT(" + expressao + ",'MM/DD') ";
						break;
					case Formatos.Data_MesDiaSB:
						Resultado = " FORMAT(" + expressao + ",'MMDD') ";
						break;
					case Formatos.Data_MesAno:
						Resultado = " FORMAT(" + expressao + ",'MM/YYYY') ";
						break;
					case Formatos.Data_MesExtAno:
						Resultado = " FORMAT(" + expressao + ",'MMMM/YYYY') ";
						break;
					case Formatos.Data_Ano:
						Resultado = " FORMAT(" + expressao + ",'YYYY') ";
						break;
					case Formatos.Data_AnoMes:
						Resultado = " FORMAT(" + expressao + ",'YYYY/MM') ";
						break;
					case Formatos.Data_AnoMesSB:
						Resultado = " FORMAT(" + expressao + ",'YYYYMM') ";
						break;
					case Formatos.Data_AnoBimestre:
						// The month maps 1–2 to 1, 3–4 to 2, up to 11–12 to 6, appended after
						// "YYYY/", so month 5 gives "/3".
						Resultado = " FORMAT(" + expressao + ",'YYYY/') & CHOOSE(FORMAT(" + expressao + ",'M'),1,1,2,2,3,3,4,4,5,5,6,6) ";
						break;
					case Formatos.Data_AnoTrimestre:
						Resultado = " FORMAT(" + expressao + ",'YYYY/Q') ";
						break;
					case Formatos.Data_AnoSemestre:
						// Semester is 1 for quarters 1–2 and 2 otherwise.
						Resultado = " FORMAT(" + expressao + ",'YYYY/') & IIF(FORMAT(" + expressao + ",'Q') <= 2, 1, 2) ";
						break;
					case Formatos.Data_Trimestre:
						Resultado = " FORMAT(" + expressao + ",'Q') ";
						break;
					case Formatos.Data_TrimestreAno:
						Resultado = " FORMAT(" + expressao + ",'Q/YYYY') ";
						break;
					case Formatos.Data_CompletaBra:
						Resultado = " FORMAT(" + expressao + ",'DD/MM/YYYY') ";
						break;
					case Formatos.Data_CompletaInt:
						Resultado = " FORMAT(" + expressao + ",'YYYY/MM/DD') ";
						break;
					case Formatos.Data_HoraBra:
						// In Access format strings, MM after HH is read as minutes.
						Resultado = " FORMAT(" + expressao + ",'DD/MM/YYYY HH:MM:SS') ";
						break;
					case Formatos.Data_HoraInt:
						Resultado = " FORMAT(" + expressao + ",'YYYY/MM/DD HH:MM:SS') ";
						break;
					case Formatos.Hora_Hora:
						Resultado = " FORMAT(" + expressao + ",'HH') ";
						break;
					case Formatos.Hora_Completa:
						Resultado = " FORMAT(" + expressao + ",'HH:MM:SS') ";
						break;
					case Formatos.Valor_Standard:
						Resultado = " FORMAT(" + expressao + ",'STANDARD') ";
						break;
					case Formatos.Valor_Currency:
						Resultado = " FORMAT(" + expressao + ",'CURRENCY') ";
						break;
					// Both currency options use the same CURRENCY format on Access.
					case Formatos.Valor_Currency2casas:
						Resultado = " FORMAT(" + expressao + ",'CURRENCY') ";
						break;
				}
			} else {
				switch (formato) {
					case Formatos.Data_dia:
						Resultado = " DATEPART(DAY," + expressao + ") ";
						break;
					case Formatos.Data_DiaSemana:
						Resultado = " DATEPART(WEEKDAY," + expressao + ") ";
						break;
					case Formatos.Data_Semana:
						Resultado = " DATEPART(WEEK," + expressao + ") ";
						break;
					case Formatos.Data_Mes:
						Resultado = " DATEPART(MONTH," + expressao + ") ";
						break;
					case Formatos.Data_MesDia:
						// Style 111 is yyyy/mm/dd, so the last 5 characters are mm/dd; style 112
						// (yyyymmdd) gives mmdd from the last 4, and style 103 (dd/mm/yyyy) gives
						// mm/yyyy from the last 7.
						Resultado = " RIGHT(CONVERT(VARCHAR," + expressao + ", 111),5) ";
						break;
					case Formatos.Data_MesDiaSB:
						Resultado = " RIGHT(CONVERT(VARCHAR," + expressao + ", 112),4) ";
						break;
					case Formatos.Data_MesAno:
						Resultado = " RIGHT(CONVERT(VARCHAR," + expressao + ", 103),7) ";
						break;
					case Formatos.Data_MesExtAno:
						Resultado = " CONVERT(VARCHAR,DATENAME(MONTH," + expressao + ") + '/' + DATENAME(YEAR," + expressao + ")) ";
						break;
					case Formatos.Data_Ano:
						Resultado = " CONVERT(VARCHAR,DATEPART(YEAR," + expressao + ")) ";
						break;
					case Formatos.Data_AnoMes:
						// VARCHAR(7) cuts style 111 down to yyyy/mm, and VARCHAR(6) cuts style 112
						// down to yyyymm.
						Resultado = " CONVERT(VARCHAR(7)," + expressao + ", 111) ";
						break;
					case Formatos.Data_AnoMesSB:
						Resultado = " CONVERT(VARCHAR(6)," + expressao + ", 112) ";
						break;
					case Formatos.Data_AnoBimestre:
						// Same month-to-bimester mapping as the Access branch.
						Resultado = " CONVERT(VARCHAR,DATEPART(YEAR," + expressao + ")) + '/' + CONVERT(VARCHAR,(CASE CONVERT(VARCHAR,DATEPART(MONTH," + expressao + ")) WHEN 1 THEN 1 WHEN 2 THEN 1 WHEN 3 THEN 2 WHEN 4 THEN 2 WHEN 5 THEN 3 WHEN 6 THEN 3 WHEN 7 THEN 4 WHEN 8 THEN 4 WHEN 9 THEN 5 WHEN 10 THEN 5 WHEN 11 THEN 6 WHEN 12 THEN 6 END)) ";
						break;
					case Formatos.Data_AnoTrimestre:
						Resultado = " CONVERT(VARCHAR,DATEPART(YEAR," + expressao + ")) + '/' + CONVERT(VARCHAR,DATEPART(QUARTER," + expressao + ")) ";
						break;
					case Formatos.Data_AnoSemestre:
						Resultado = " CONVERT(VARCHAR,DATEPART(YEAR," + expressao + ")) + '/' + CONVERT(VARCHAR,(CASE WHEN CONVERT(VARCHAR,DATEPART(QUARTER," + expressao + ")) <= 2 THEN '1' ELSE '2' END)) ";
						break;
					case Formatos.Data_Trimestre:
						Resultado = " DATEPART(QUARTER," + expressao + ") ";
						break;
					case Formatos.Data_TrimestreAno:
						Resultado = " CONVERT(VARCHAR,DATEPART(QUARTER," + expressao + ")) + '/' + CONVERT(VARCHAR,DATEPART(YEAR," + expressao + ")) ";
						break;
					case Formatos.Data_CompletaBra:
						Resultado = " CONVERT(VARCHAR," + expressao + ", 103) ";
						break;
					case Formatos.Data_CompletaInt:
						Resultado = " CONVERT(VARCHAR," + expressao + ", 111) ";
						break;
					case Formatos.Data_HoraBra:
						// Style 08 appends hh:mi:ss after the date part.
						Resultado = " CONVERT(VARCHAR," + expressao + ", 103) + ' ' + CONVERT(VARCHAR," + expressao + ", 08) ";
						break;
					case Formatos.Data_HoraInt:
						Resultado = " CONVERT(VARCHAR," + expressao + ", 111) + ' ' + CONVERT(VARCHAR," + expressao + ", 08) ";
						break;
					case Formatos.Hora_Hora:
						Resultado = " DATEPART(HOUR," + expressao + ") ";
						break;
					case Formatos.Hora_Completa:
						Resultado = " CONVERT(VARCHAR," + expressao + ", 08) ";
						break;
					case Formatos.Valor_Standard:
						// Standard and currency both convert to MONEY; the two-decimal variant
						// converts to decimal(18,2).
						Resultado = " CONVERT(MONEY," + expressao + ") ";
						break;
					case Formatos.Valor_Currency:
						Resultado = " CONVERT(MONEY," + expressao + ") ";
						break;
					case Formatos.Valor_Currency2casas:
						Resultado = " CONVERT(decimal(18,2)," + expressao + ") ";
						break;
				}
			}
			return Resultado;
		}
	}
}
