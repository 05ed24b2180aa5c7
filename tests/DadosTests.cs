/*
 * Exercises the data layer against the TDS server of the shared Base fixture. It covers DbSql
 * queries, commands, schema changes, key generation and transactions; DbTabelaDef mapping;
 * configuration and permission reads; and the per-user state kept by ClassOrdemGrids and
 * ComboCheckUN. Most tests start with fBase.Preparar, which empties the five shared tables and
 * inserts only that test's rows, so results don't depend on test order. Tests that create their
 * own tables drop them before the end. Passing unidade: 0 leaves the business unit to
 * Tabela_Config's Minha_UN, and several expected numbers are built from it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace Garlavel.Tests
{
    [Collection("Base")]
    public class DadosTests
    {
        /// <summary>
        /// The shared fixture. Its Db and Config build connections to the same server and database,
        /// so rows written by one connection are seen by the next.
        /// </summary>
        private readonly BaseTeste fBase;

        public DadosTests(BaseTeste baseTeste)
        {
            fBase = baseTeste;
        }

        [Fact]
        public void DbSql_ConsultasEComandos()
        {
            // Versao and Minha_UN are read back below through GetVersao and IdUnidadeAtual.
            fBase.Preparar("INSERT INTO Tabela_Config (Versao, Minha_UN) VALUES ('12.3', 4)");
            using (var db = fBase.Db())
            {
                // ExecuteNonQuery returns the affected row count: 1 for each single-row insert.
                Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO, DESCRICAO) VALUES (1, 'Matriz')"));
                Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO, DESCRICAO) VALUES (2, 'Filial')"));
                Assert.Equal("Filial", db.ExecuteScalar("SELECT DESCRICAO FROM TABELA_UNIDADE_NEGOCIO WHERE CODIGO = 2"));
                Assert.Equal(2, db.Fill("SELECT * FROM TABELA_UNIDADE_NEGOCIO").Rows.Count);
                // FillResult wraps the table in Dados; CODIGO comes back as the int 1.
                Assert.Equal(1, db.FillResult("SELECT CODIGO FROM TABELA_UNIDADE_NEGOCIO WHERE CODIGO = 1").Dados.Rows[0]["CODIGO"]);

                var erro = db.FillResult("SELECT * FROM Tabela_Inexistente");
                // A failing query does not throw. FillResult reports Sucesso false with the code
                // "ERRO-FillResult", and ExecuteNonQuery returns -1.
                Assert.False(erro.Sucesso);
                Assert.Equal("ERRO-FillResult", erro.Codigo);
                Assert.Equal(-1, db.ExecuteNonQuery("UPDATE Tabela_Inexistente SET X = 1"));

                Assert.True(db.TabelaExiste("Tabela_Config"));
                Assert.False(db.TabelaExiste("Tabela_Inexistente"));
                Assert.True(db.CampoExiste("Tabela_Fun", "Mestre"));
                Assert.False(db.CampoExiste("Tabela_Fun", "Inexistente"));
                // The list is expected to hold the name in upper case, although other calls in
                // these tests spell it Tabela_Habilita.
                Assert.Contains("TABELA_HABILITA", db.GetListaTables());
                Assert.Equal("12.3", db.GetVersao());
                Assert.True(db.ExisteRegistros("TABELA_UNIDADE_NEGOCIO"));
                // Tabela_Fun was emptied by Preparar, so it has no rows.
                Assert.False(db.ExisteRegistros("Tabela_Fun"));

                db.Excluir("TABELA_UNIDADE_NEGOCIO", "CODIGO", 1);
                // Unlike ExecuteNonQuery, Excluir throws on a missing table.
                Assert.ThrowsAny<Exception>(() => db.Excluir("Tabela_Inexistente", "CODIGO", 1));
                // Only the Filial row (CODIGO 2) is left after deleting CODIGO 1.
                Assert.Equal(1, Convert.ToInt32(db.ExecuteScalar("SELECT COUNT(*) FROM TABELA_UNIDADE_NEGOCIO")));
                db.DeleteAllFrom("TABELA_UNIDADE_NEGOCIO");
                Assert.False(db.ExisteRegistros("TABELA_UNIDADE_NEGOCIO"));
            }
            using (var db = new DbSql(fBase.Config(unidade: 0)))
            {
                // With unidade 0 in the config, the current unit comes from Minha_UN, inserted as
                // 4 at the start of the test.
                Assert.Equal(4, db.IdUnidadeAtual);
            }
        }

        [Fact]
        public void DbSql_AlteraEstrutura()
        {
            using (var db = fBase.Db())
            {
                // Nome starts at 5 characters, so the longer insert further down only fits after
                // the widening.
                db.ExecuteNonQuery("CREATE TABLE Tabela_Estrutura (Nome NVARCHAR(5) NULL)");
                db.ExecuteNonQuery("INSERT INTO Tabela_Estrutura (Nome) VALUES ('abc')");

                db.UpdateDatabaseAdicionaCampo<int>("Tabela_Estrutura", "Quantidade");
                Assert.True(db.CampoExiste("Tabela_Estrutura", "Quantidade"));
                // Adding a column that already exists returns -1 instead of throwing.
                Assert.Equal(-1, db.UpdateDatabaseAdicionaCampo<int>("Tabela_Estrutura", "Quantidade"));

                // The asserts below show this column becomes the table's auto-increment primary
                // key, numbering the existing row 1.
                db.UpdateDatabaseAdicionaCampo("Tabela_Estrutura", "Codigo", 0, typeof(int), true);
                Assert.True(db.UpdateDatabaseAumentaCampoTexto("Tabela_Estrutura", "Nome", 100));
                db.ExecuteNonQuery("INSERT INTO Tabela_Estrutura (Nome, Quantidade) VALUES ('um nome maior que cinco', 3)");

                DataTable modelo = db.GetSchema("Tabela_Estrutura");
                Assert.Equal("Codigo", modelo.PrimaryKey.Single().ColumnName);
                Assert.True(modelo.PrimaryKey[0].AutoIncrement);
                DataTable dados = db.Fill("SELECT Codigo, Nome, Quantidade FROM Tabela_Estrutura ORDER BY Codigo");
                // The row inserted before the new columns has Codigo 1 and NULL in Quantidade.
                Assert.Equal(new object[] { 1, "abc", DBNull.Value }, dados.Rows[0].ItemArray);
                Assert.Equal(new object[] { 2, "um nome maior que cinco", 3 }, dados.Rows[1].ItemArray);
                db.ExecuteNonQuery("DROP TABLE Tabela_Estrutura");
            }
        }

        [Fact]
        public void DbSql_UpdateInsereEDepoisAtualizaPelaChave()
        {
            // Minha_UN 3 is the unit behind the Complementar value below.
            fBase.Preparar("INSERT INTO Tabela_Config (Minha_UN) VALUES (3)");
            using (var db = new DbSql(fBase.Config(unidade: 0)))
            {
                db.ExecuteNonQuery("CREATE TABLE Tabela_Pedido (Codigo INT IDENTITY(1, 1) PRIMARY KEY, Complementar INT NULL, Cliente NVARCHAR(50) NULL)");
                var linha = new DbSqlRow("Tabela_Pedido");
                // Key 0 with AutoIncrement means the first Update inserts the row, and the
                // generated identity is written back into the field.
                linha.Add(new DbSqlField("Codigo", 0, typeof(int), false) { Chave = DbCampoChaves.Simples, AutoIncrement = true });
                linha.Add("Complementar", 0, true);
                linha.Add("Cliente", "Ana");
                Assert.True(db.Update(linha));
                Assert.Equal(1, Convert.ToInt32(linha["Codigo"].Value));
                // Complementar comes back as 3000001, that is 3 × 1,000,000 + 1, a number in unit
                // 3's block.
                Assert.Equal(3000001, Convert.ToInt32(linha["Complementar"].Value));

                linha["Cliente"].Value = "Bia";
                // The key is now 1, so this Update changes that row in place; the table still
                // holds a single row afterwards.
                db.Update(linha);
                DataTable dados = db.Fill("SELECT * FROM Tabela_Pedido");
                Assert.Equal(new object[] { 1, 3000001, "Bia" }, dados.Rows.Cast<DataRow>().Single().ItemArray);
                db.ExecuteNonQuery("DROP TABLE Tabela_Pedido");
                // Update reports false instead of throwing once the table is gone.
                Assert.False(db.Update(linha));
            }
        }

        [Fact]
        public void DbSql_ProximoIdComESemUN()
        {
            fBase.Preparar("INSERT INTO Tabela_Config (Minha_UN) VALUES (2)", "INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO) VALUES (7)",
                "INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO) VALUES (2000005)");
            using (var db = new DbSql(fBase.Config(unidade: 0)))
            {
                // 2000005 is the largest code, so plain max+1 and unit 2's block (2,000,000
                // upward) give the same 2000006 here.
                Assert.Equal(2000006, db.GetProximoID("TABELA_UNIDADE_NEGOCIO", "CODIGO"));
            }
            fBase.Preparar("INSERT INTO Tabela_Config (Minha_UN) VALUES (2)", "INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO) VALUES (7)",
                "INSERT INTO Tabela_Habilita (Codigo, Funcionario, Habilitado) VALUES (9025, 0, 1)");
            using (var db = new DbSql(fBase.Config(unidade: 0)))
            {
                // With the enabled 9025 row, the next id stays inside unit 2's block, ignoring
                // code 7: 2 × 1,000,000 + 1 = 2000001.
                Assert.Equal(2000001, db.GetProximoID("TABELA_UNIDADE_NEGOCIO", "CODIGO"));
                db.ExecuteNonQuery("INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO) VALUES (2000001)");
                // Once 2000001 exists, the next id in the block is 2000002.
                Assert.Equal(2000002, db.GetProximoID("TABELA_UNIDADE_NEGOCIO", "CODIGO"));
            }
            using (var db = new DbSql(fBase.Config(unidade: 0)) { UsaUN = false })
            {
                // With UsaUN false the next id is plain max+1: the codes are 7 and 2000001, so
                // 2000002.
                Assert.Equal(2000002, db.GetProximoID("TABELA_UNIDADE_NEGOCIO", "CODIGO"));
                db.DeleteAllFrom("TABELA_UNIDADE_NEGOCIO");
                // On an empty table the first id is 1.
                Assert.Equal(1, db.GetProximoID("TABELA_UNIDADE_NEGOCIO", "CODIGO"));
            }
        }

        [Fact]
        public void DbSql_TransacaoConfirmadaEDesfeita()
        {
            fBase.Preparar();
            using (var db = fBase.Db())
            {
                Assert.True(db.Begin());
                // A second Begin while a transaction is open returns false.
                Assert.False(db.Begin());
                db.ExecuteNonQuery("INSERT INTO Tabela_Fun (Codigo, Mestre) VALUES (1, 0)");
                Assert.True(db.Commit());

                db.Begin();
                db.ExecuteNonQuery("INSERT INTO Tabela_Fun (Codigo, Mestre) VALUES (2, 0)");
                // Inside the transaction, the same connection already sees the uncommitted insert.
                Assert.Equal(2, Convert.ToInt32(db.ExecuteScalar("SELECT COUNT(*) FROM Tabela_Fun")));
                db.Rollback();
                // Rollback also closes the connection. The next ExecuteScalar still works and sees
                // only the committed row.
                Assert.False(db.IsConnectionOpen);
                Assert.Equal(1, Convert.ToInt32(db.ExecuteScalar("SELECT COUNT(*) FROM Tabela_Fun")));
            }
        }

        [Fact]
        public void DbTabelaDef_GravaCarregaEExclui()
        {
            using (var db = fBase.Db())
            {
                db.ExecuteNonQuery("CREATE TABLE Tabela_Teste (Codigo INT IDENTITY(1, 1) PRIMARY KEY, Nome NVARCHAR(10) NULL, Obs NVARCHAR(MAX) NULL)");
                // Temporario has no column in the table; Gravar still succeeds.
                var um = new Tabela_Teste { Nome = "Primeiro registro", Obs = "um", Temporario = "x" };
                Assert.True(um.Gravar(db));
                Assert.Equal(1, um.Codigo);
                // Nome is cut to the column's 10 characters, and Codigo is filled from the
                // identity.
                Assert.Equal("Primeiro r", um.Nome);
                um.Obs = "alterado";
                // With Codigo set, this Gravar updates the existing row, as the Carregar of Codigo
                // = 1 then shows.
                um.Gravar(db);
                new Tabela_Teste { Nome = "Ana" }.Gravar(db);

                var lido = new Tabela_Teste();
                Assert.True(lido.Carregar(db, "Codigo = 1"));
                Assert.Equal("alterado", lido.Obs);
                // Carregar returns false when no row matches the filter.
                Assert.False(new Tabela_Teste().Carregar(db, "Codigo = 9"));
                var primeiro = new Tabela_Teste();
                Assert.True(primeiro.CarregaPrimeiro(db));
                // Ordered by Nome, "Ana" comes before the truncated "Primeiro r".
                Assert.Equal(new[] { "Ana", "Primeiro r" }, DbTabelaDef.CarregarTodos<Tabela_Teste>(db, "Nome").Select(t => t.Nome));
                Assert.Equal(2, DbTabelaDef.Carregar<Tabela_Teste>(db, "Codigo > 0").Count);
                // A null filter gives an empty list, not every row.
                Assert.Empty(DbTabelaDef.Carregar<Tabela_Teste>(db, null));
                // Tabela_TesteResumo reads the same two rows of the same table.
                Assert.Equal(2, DbTabelaDef.CarregarTodos<Tabela_TesteResumo>(db).Count);
                Assert.Equal("Ana", DbTabelaDef.Carregar<Tabela_TesteResumo>(db, "Codigo = 2").Single().Nome);
                // CarregarSql maps columns by their alias: Codigo + 10 gives 12 for row 2, and
                // Nome AS Obs puts "Ana" into Obs.
                var porSql = DbTabelaDef.CarregarSql<Tabela_Teste>(db, "SELECT Codigo + 10 AS Codigo, Nome AS Obs FROM Tabela_Teste WHERE Codigo = 2").Single();
                Assert.Equal(12, porSql.Codigo);
                Assert.Equal("Ana", porSql.Obs);

                // Excluir deletes by the key and returns null on success.
                Assert.Null(DbTabelaDef.Excluir(db, new Tabela_Teste { Codigo = 1 }));
                Assert.Equal("Ana", DbTabelaDef.CarregarTodos<Tabela_Teste>(db).Single().Nome);
                db.ExecuteNonQuery("DROP TABLE Tabela_Teste");
                Assert.False(new Tabela_Teste { Nome = "Bia" }.Gravar(db));
                // After the drop, Gravar returns false and Excluir returns something non-null
                // instead of throwing.
                Assert.NotNull(DbTabelaDef.Excluir(db, new Tabela_Teste { Codigo = 2 }));

                // A text primary key, to check that Excluir also works with a non-numeric key.
                db.ExecuteNonQuery("CREATE TABLE Tabela_Sigla (Sigla NVARCHAR(5) PRIMARY KEY)");
                db.ExecuteNonQuery("INSERT INTO Tabela_Sigla (Sigla) VALUES ('SP')");
                Assert.Null(DbTabelaDef.Excluir(db, new Tabela_Sigla { Sigla = "SP" }));
                Assert.False(db.ExisteRegistros("Tabela_Sigla"));
                db.ExecuteNonQuery("DROP TABLE Tabela_Sigla");
            }
        }

        [Fact]
        public void DbTabelaDef_InsertEUpdate()
        {
            using (var db = fBase.Db())
            {
                db.ExecuteNonQuery("CREATE TABLE Tabela_Teste (Codigo INT IDENTITY(1, 1) PRIMARY KEY, Nome NVARCHAR(10) NULL, Obs NVARCHAR(MAX) NULL)");
                Assert.True(new Tabela_Teste { Nome = "Ana" }.INSERT(db).Sucesso);
                var registro = new Tabela_Teste { Nome = "Segundo registro", Temporario = "x" };
                Assert.True(registro.INSERT(db).Sucesso);
                // The second insert gets identity 2, written back into the object.
                Assert.Equal(2, registro.Codigo);
                registro.Obs = "alterado";
                Assert.True(registro.UPDATE(db).Sucesso);
                DataTable dados = db.Fill("SELECT Codigo, Nome, Obs FROM Tabela_Teste ORDER BY Codigo");
                // Obs was never set on the first record, so it is stored as NULL.
                Assert.Equal(new object[] { 1, "Ana", DBNull.Value }, dados.Rows[0].ItemArray);
                // Nome is cut to 10 characters on INSERT as well.
                Assert.Equal(new object[] { 2, "Segundo re", "alterado" }, dados.Rows[1].ItemArray);
                db.ExecuteNonQuery("DROP TABLE Tabela_Teste");

                SqlINSERTResult erro = new Tabela_Teste { Nome = "Ana" }.INSERT(db);
                Assert.False(erro.Sucesso);
                // Inserting into the dropped table fails without throwing and comes with a
                // message.
                Assert.NotEmpty(erro.Mensagem);
            }
        }

        [Fact]
        public void ConfigBaseEDbSeguranca_LeemEGravam()
        {
            fBase.Preparar("INSERT INTO Tabela_Config (DescricaoAplicacao, Email_Host) VALUES ('Loja', 'smtp.local')",
                "INSERT INTO Tabela_Habilita (Codigo, Funcionario, Habilitado) VALUES (9025, 0, 1)");
            // ConfigBase's static values are read from this config from here on.
            ConfigBase.Registrar(fBase.Config());
            Assert.Equal("Loja", ConfigBase.DescricaoAplicacao);
            Assert.Equal("smtp.local", ConfigBase.EmailHost);
            // An Email_Host row with no password gives an empty string, not null.
            Assert.Equal(string.Empty, ConfigBase.EmailSenha);
            // The enabled 9025 row inserted above turns UsaUN on.
            Assert.True(ConfigBase.UsaUN);

            var seguranca = new DbSeguranca(fBase.Config());
            // The five calls behave as if the third argument true stores the fourth and false
            // reads the stored value, falling back to the fourth when nothing is stored: default
            // true, store false, read false, store true, read true.
            Assert.True(seguranca.PermissoesV6(100, 5, false, true));
            Assert.False(seguranca.PermissoesV6(100, 5, true, false));
            Assert.False(seguranca.PermissoesV6(100, 5, false, true));
            seguranca.PermissoesV6(100, 5, true, true);
            Assert.True(seguranca.PermissoesV6(100, 5, false, false));
            // Built without a config, it still returns true for the enabled 9025 row.
            Assert.True(new DbSeguranca().PermissoesV6(9025, 0, false, false));

            // Same pattern: no stored value, so the default 3 comes back. Storing 8 and then 9
            // leaves 9, and another second argument (6) still gets its default.
            Assert.Equal(3, seguranca.Ordenacao(200, 5, false, 3));
            seguranca.Ordenacao(200, 5, true, 8);
            seguranca.Ordenacao(200, 5, true, 9);
            Assert.Equal(9, seguranca.Ordenacao(200, 5, false, 3));
            Assert.Equal(3, seguranca.Ordenacao(200, 6, false, 3));
        }

        [Fact]
        public void ExBase_PermissoesV6()
        {
            // User 1 is Mestre and user 2 is not. The only Habilita row enables code 1020000 for
            // Funcionario 2.
            fBase.Preparar("INSERT INTO Tabela_Fun (Codigo, Mestre) VALUES (1, 1)", "INSERT INTO Tabela_Fun (Codigo, Mestre) VALUES (2, 0)",
                "INSERT INTO Tabela_Habilita (Codigo, Funcionario, Habilitado) VALUES (1020000, 2, 1)");
            var mestre = new ExBase();
            mestre.SetHost(fBase.Host(usuario: 1));
            Assert.False(mestre.PermissoesV6(1020001, 2));
            Assert.True(mestre.PermissoesV6(1020001, 1));
            Assert.True(mestre.PermissoesV6(1020000, 2));
            Assert.False(mestre.PermissoesV6(1020001, 2, ignoraMestre: true));

            var comum = new ExBase();
            comum.SetHost(fBase.Host(usuario: 2));
            // For the plain user 2, 1020000 is enabled by its row, and 1020001, with no row, is
            // not.
            Assert.True(comum.PermissoesV6(1020000, 2));
            Assert.False(comum.PermissoesV6(1020001, 2));
            // A second argument of -1 gives true even with no row.
            Assert.True(comum.PermissoesV6(1020001, -1));
            // The four-argument form with true, true stores the permission, so the following read
            // returns true.
            comum.PermissoesV6(1020001, 2, true, true);
            Assert.True(comum.PermissoesV6(1020001, 2));
        }

        [Fact]
        public void ClassOrdemGrids_GuardaEReleOrdemDoUsuario()
        {
            fBase.Preparar();
            var tela = new ExBase();
            tela.SetHost(fBase.Host(usuario: 4));
            var grid = new AxSSDataWidgets_B.AxSSDBGrid();
            var ordem = new ClassOrdemGrids(tela);
            // Both instances use the same grid and ids, so the second one reads back what the
            // first stored for user 4.
            ordem.Configurar(grid, 0, 5001, 5002, 0, true);
            ordem.Ordenar(grid, 2);
            ordem.Ordenar(grid, 2);
            // Column 2 twice (flipping its direction), then column 1, which starts fresh with
            // direction true; that is the state expected after reloading.
            ordem.Ordenar(grid, 1);

            var outra = new ClassOrdemGrids(tela);
            outra.Configurar(grid, 0, 5001, 5002, 0, true);
            outra.Carregar();
            Assert.Equal(1, outra.GetColLastOrder(grid));
            Assert.True(outra.GetLastOrder(grid));
            Assert.False(outra.TrocouUsuario);

            // Changing the user on the shared config makes the next Carregar notice the switch.
            // User 5 has nothing stored, so the column goes back to 0.
            tela.Config.IdUsuario = 5;
            outra.Carregar();
            Assert.True(outra.TrocouUsuario);
            Assert.Equal(0, outra.GetColLastOrder(grid));
        }

        [Fact]
        public void ComboCheckUN_ListaEMarcaAsUnidadesDoUsuario()
        {
            // Three units are inserted, but the expected list shows only Centro and Matriz, sorted
            // by description; Norte, code 3, is absent. "(Todas)" comes first.
            fBase.Preparar("INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO, DESCRICAO) VALUES (1, 'Matriz')",
                "INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO, DESCRICAO) VALUES (2, 'Centro')",
                "INSERT INTO TABELA_UNIDADE_NEGOCIO (CODIGO, DESCRICAO) VALUES (3, 'Norte')",
                "INSERT INTO Tabela_Habilita (Codigo, Funcionario, Habilitado) VALUES (7030003, 1, 0)");
            using (var combo = new Controls.ComboCheckUN())
            {
                // Unit 2 in the config makes Centro the item marked at load.
                combo.SetConfig(fBase.Config(usuario: 1, unidade: 2));
                combo.Carregar();
                var lista = combo.Controls.OfType<System.Windows.Forms.CheckedListBox>().Single();
                Assert.Equal(new[] { "(Todas)", "Centro - 2", "Matriz - 1" }, lista.Items.Cast<object>().Select(i => i.ToString()));
                Assert.Equal("2", combo.UNsMarcadas);
                Assert.Equal("Centro - 2", combo.UNsMarcadasDescritas);

                // Checking Matriz too, with every listed unit now checked, also checks "(Todas)".
                // The codes come out as "2, 1", and the description becomes "Todas UNs".
                lista.SetItemChecked(2, true);
                Assert.True(lista.GetItemChecked(0));
                Assert.Equal("2, 1", combo.UNsMarcadas);
                Assert.Equal("Todas UNs", combo.UNsMarcadasDescritas);
                lista.SetItemChecked(1, false);
                // Unchecking one unit clears "(Todas)" again.
                Assert.False(lista.GetItemChecked(0));
                Assert.Equal("Matriz - 1", combo.UNsMarcadasDescritas);

                // Loading a second time rebuilds the list instead of appending to it: still 3
                // items.
                combo.Carregar();
                Assert.Equal(3, lista.Items.Count);
            }
        }
    }
}
