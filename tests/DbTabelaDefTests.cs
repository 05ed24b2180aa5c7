using System;
using System.Linq;
using Xunit;

namespace Garlavel.Tests
{
    /// <summary>
    /// Fixture with an int key, a string with an explicit size, a string with the parameterless
    /// size attribute and one property marked not to persist.
    /// </summary>
    public class Tabela_Teste : DbTabelaDef
    {
        [DbChaveSimples]
        public int Codigo { get; set; }

        [DbTamanho(10)]
        public string Nome { get; set; }

        [DbTamanho]
        public string Obs { get; set; }

        [DbNaoPersistir]
        public string Temporario { get; set; }
    }

    /// <summary>
    /// The GetNome override makes this class report the table name Tabela_Teste instead of a name
    /// of its own.
    /// </summary>
    public class Tabela_TesteResumo : DbTabelaDef
    {
        public string Nome { get; set; }

        public override string GetNome()
        {
            return "Tabela_Teste";
        }
    }

    public class Tabela_Sigla : DbTabelaDef
    {
        [DbChaveSimples(false)]
        public string Sigla { get; set; }
    }

    public class DbTabelaDefTests
    {
        [Fact]
        public void GetTamanhoECampos_SeguemOsAtributos()
        {
            Assert.Equal(10, new Tabela_Teste()["Nome"].Tamanho);
            var tabela = new Tabela_Teste();
            // The name is passed in lower case, so the size lookup is asserted to match field
            // names regardless of case.
            Assert.Equal(10, tabela.GetTamanho("nome"));
            Assert.Equal(DbSql.TEXTO_MAXIMO, tabela.GetTamanho("Obs"));
            // An int key with no size attribute gives -1, while an unknown name gives 0, so the
            // two results can be told apart.
            Assert.Equal(-1, tabela.GetTamanho("Codigo"));
            Assert.Equal(0, tabela.GetTamanho("Inexistente"));

            var codigo = tabela.Campos.Single(c => c.Nome == "Codigo");
            Assert.Equal(DbCampoChaves.Simples, codigo.Chave);
            // Only the parameterless DbChaveSimples is applied to Codigo, and the resulting field
            // is asserted to be an autocounter.
            Assert.True(codigo.Autocontador);
            Assert.Equal(DbCampoChaves.Nenhuma, tabela["Nome"].Chave);
            Assert.False(tabela["Temporario"].Persistir);
            Assert.True(tabela["Obs"].Persistir);
            // ToString gives the table name, which here equals the class name.
            Assert.Equal("Tabela_Teste", tabela.ToString());
        }

        [Fact]
        public void DbSql_DialetoDeCadaTipo()
        {
            // Day 11 and month 12 differ, so the day/month order of the Access literal and the
            // yyyyMMdd SQL Server literal can each be checked.
            var data = new DateTime(2026, 12, 11, 10, 20, 30);
            // Both DbSql objects are built from DbConfig values alone, and the dialect comes from
            // DbTipo.
            using (var access = new DbSql(new DbConfig(null) { DbTipo = (int)Tipos.Access, DbArquivo = "Garlavel.mdb" }))
            using (var sql = new DbSql(new DbConfig(null) { DbTipo = (int)Tipos.SQLServer, DbServidor = "127.0.0.1,1", DbDatabase = "Garlavel" }))
            {
                Assert.Equal(Tipos.Access, access.Tipo);
                Assert.Equal(Tipos.SQLServer, sql.Tipo);
                Assert.False(access.IsConnectionOpen || sql.IsConnectionOpen);
                Assert.Equal("127.0.0.1,1", sql.SqlServerName);

                Assert.Equal("TRUE ", access.Con_Boolean(true));
                Assert.Equal("0 ", sql.Con_Boolean(false));
                // With its flag set, Access keeps the time and wraps the day/month literal in
                // CDBL(CVDATE(...)). With no flags, SQL Server gives only the date.
                Assert.Equal("CDBL(CVDATE('11/12/2026 10:20:30'))", access.Con_DataHora(data, true));
                Assert.Equal("'20261211'", sql.Con_DataHora(data));
                // With both flags set, the SQL Server form replaces the time of day with 23:59:59.
                Assert.Equal("'20261211 23:59:59'", sql.Con_DataHora(data, true, true));
                Assert.Equal(" MID(x, 1, 2)", access.Con_Mid("x", 1, 2));
                Assert.Equal(" SUBSTRING(x, 1, 2)", sql.Con_Mid("x", 1, 2));
                // Access uses quoted interval codes ('M', 'YYYY'), while SQL Server uses bare
                // keywords such as YEAR.
                Assert.Equal(" DATEDIFF('M',a,b) ", access.Con_DateDiff(TipoDiferenca.Dif_Mes, "a", "b"));
                Assert.Equal(" DATEDIFF(YEAR,a,b) ", sql.Con_DateDiff(TipoDiferenca.Dif_Ano, "a", "b"));
                Assert.Equal(" DATEDIFF('YYYY',a,b) ", access.Con_DateDiff(TipoDiferenca.Dif_Ano, "a", "b"));
                Assert.Equal(" VARCHAR(50) ", access.GetTypeName<string>(DbSql.TEXTO_VAZIO));
                Assert.Equal(" VARCHAR(10) ", sql.GetTypeName<string>(10));
                // The maximum text size yields NVARCHAR(MAX) with no padding spaces, unlike the
                // sized VARCHAR forms.
                Assert.Equal("NVARCHAR(MAX)", sql.GetTypeName<string>(DbSql.TEXTO_MAXIMO));
                Assert.Equal("Id  VARCHAR(5) ", sql.GetPrimaryKey("Id", DbCampoChaves.Simples, typeof(string), 5));
                Assert.Equal(" INT ", sql.GetTypeName<Tipos>(0));
                // A simple key becomes AUTOINCREMENT in Access and INT IDENTITY PRIMARY KEY in SQL
                // Server. A calculated key gets no identity.
                Assert.Equal("Id AUTOINCREMENT(1, 1)", access.GetPrimaryKey("Id", DbCampoChaves.Simples));
                Assert.Equal("Id INT IDENTITY(1, 1) PRIMARY KEY", sql.GetPrimaryKey("Id", DbCampoChaves.Simples));
                Assert.Equal("Id INT PRIMARY KEY", sql.GetPrimaryKey("Id", DbCampoChaves.Calculada));
                // Only SQL Server turns the * and ? wildcards into % and _. Access keeps them
                // unchanged.
                Assert.Equal("a%b_", sql.Con_CaracterEspecial("a*b?"));
                Assert.Equal("a*b?", access.Con_CaracterEspecial("a*b?"));
            }
        }
    }
}
