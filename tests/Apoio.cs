using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garlavel.Stubs.SqlServer;
using Xunit;

// Os testes abrem formulários e mudam a configuração estática de DbSql: um de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garlavel.Tests
{
    /// <summary>
    /// O contêiner do host Garlavel: DbConfig e HostInfo leem estas propriedades por reflexão.
    /// </summary>
    public class HostTeste : UserControl
    {
        public int IdUsuario { get; set; }
        public int IdUnidade { get; set; }
        public string DbArquivo { get; set; }
        public int DbTipo { get; set; }
        public string DbServidor { get; set; }
        public string DbDatabase { get; set; }
        public string DbUsuario { get; set; }
        public string DbSenha { get; set; }
        public string Parametros { get; set; }
    }

    /// <summary>
    /// O SQL Server substituto numa porta livre, com o esquema de src/Garlavel.sql carregado.
    /// </summary>
    public class BaseTeste : IDisposable
    {
        /// <summary>
        /// A fresh folder per instance, so files left by other runs are never read here.
        /// </summary>
        public readonly string Pasta = Path.Combine(Path.GetTempPath(), "garlavel-base-" + Guid.NewGuid().ToString("N"));
        private readonly ServidorTds fServidor;

        public BaseTeste()
        {
            Directory.CreateDirectory(Pasta);
            // Port 0 lets the server pick a free port; Host reads the chosen one back from Porta.
            fServidor = new ServidorTds(Path.Combine(Pasta, "garlavel.db"), 0);
            fServidor.Iniciar();
            // DbSql() procura a base padrão (Garlavel.mdb) antes de usar a conexão já configurada
            File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DbSql.ArquivoPadrao), new byte[0]);
            using (var db = Db())
            {
                // The script is cut at every ';' and only the pieces containing CREATE run, so a
                // CREATE with a ';' in its text would be split and fail the assert.
                foreach (string comando in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Garlavel.sql")).Split(';'))
                {
                    if (comando.Contains("CREATE"))
                        Assert.True(db.ExecuteNonQueryResult(comando).Sucesso, comando);
                }
            }
        }

        public HostTeste Host(int usuario = 1, int unidade = 1)
        {
            return new HostTeste
            {
                IdUsuario = usuario, IdUnidade = unidade, DbTipo = (int)Tipos.SQLServer, DbServidor = "127.0.0.1," + fServidor.Porta,
                DbDatabase = "Garlavel", DbUsuario = "sa", DbSenha = "teste", DbArquivo = Path.Combine(Pasta, "Garlavel.mdb")
            };
        }

        public DbConfig Config(int usuario = 1, int unidade = 1)
        {
            return new DbConfig(Host(usuario, unidade));
        }

        public DbSql Db()
        {
            return new DbSql(Config());
        }

        /// <summary>
        /// Esvazia as tabelas e executa os comandos.
        /// </summary>
        public void Preparar(params string[] comandos)
        {
            using (var db = Db())
            {
                // Only these five tables are emptied; a table a test creates itself must be
                // dropped by that test.
                foreach (string tabela in new[] { "Tabela_Config", "Tabela_Habilita", "Tabela_Ordenacao", "Tabela_Fun", "TABELA_UNIDADE_NEGOCIO" })
                    db.DeleteAllFrom(tabela);
                foreach (string comando in comandos)
                    Assert.True(db.ExecuteNonQueryResult(comando).Sucesso, comando);
            }
        }

        public void Dispose()
        {
            fServidor.Dispose();
        }
    }

    public static class Telas
    {
        /// <summary>
        /// Os controles dentro do controle, em qualquer nível.
        /// </summary>
        public static IEnumerable<Control> Todos(Control pai)
        {
            // Depth-first: each control comes before its children, and pai itself is not included.
            return pai.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Todos(c)));
        }
    }

    /// <summary>
    /// One BaseTeste, and so one server and one schema load, is shared by every class in the "Base"
    /// collection.
    /// </summary>
    [CollectionDefinition("Base")]
    public class ColecaoBase : ICollectionFixture<BaseTeste>
    {
    }
}
