/*
 * Tests for the file, encryption, result and combo-box helpers. Each test drives the helper only
 * through its public or protected members and asserts the values returned. The file test creates
 * and removes its own uniquely named temporary folder.
 */
using System;
using System.IO;
using Xunit;

namespace Garlavel.Tests
{
    public class UtilTests
    {
        [Fact]
        public void ArquivoUtil_TamanhoMoverLerEscreverDeletar()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "garlavel-arq-" + Guid.NewGuid().ToString("N"));
            Assert.True(ArquivoUtil.CriarDiretorio(pasta));
            string origem = Path.Combine(pasta, "a.txt");
            string destino = Path.Combine(pasta, "b.txt");

            // The content is 2047 characters plus a newline, and its size is expected to be
            // formatted as "2 KB".
            Assert.True(ArquivoUtil.WriteAllText(origem, new string('x', 2047) + "\n"));
            Assert.Equal("2 KB", ArquivoUtil.GetTamanhoArquivoFormatado(origem));
            Assert.True(ArquivoUtil.Mover(origem, destino));
            Assert.False(ArquivoUtil.ExisteArquivo(origem));
            // Moving a source that no longer exists reports false instead of throwing.
            Assert.False(ArquivoUtil.Mover(origem, destino));
            Assert.Equal(new string('x', 2047), ArquivoUtil.ReadAllLines(destino)[0]);
            // Reading a missing file is expected to return null rather than an empty array.
            Assert.Null(ArquivoUtil.ReadAllLines(origem));
            Assert.True(ArquivoUtil.Deletar(destino));
            Assert.False(ArquivoUtil.ExisteArquivo(destino));

            File.WriteAllBytes(origem, new byte[0]);
            Assert.Equal("0 Bytes", ArquivoUtil.GetTamanhoArquivoFormatado(origem));
            // This fails because the parent path is a file, not a folder.
            Assert.False(ArquivoUtil.CriarDiretorio(Path.Combine(origem, "sub")));
            Directory.Delete(pasta, true);
        }

        [Fact]
        public void CriptografiaUtil_ValorConhecidoEIdaEVolta()
        {
            // Pins one known output so that any change to the algorithm is caught.
            Assert.Equal("DS", CriptografiaUtil.Criptografar("ab"));
            // Without a key, the round trip returns the text in upper case.
            Assert.Equal("GARLAVEL", CriptografiaUtil.Descriptografar(CriptografiaUtil.Criptografar("Garlavel")));
            Assert.Equal("0A09", CriptografiaUtil.Criptografar("AB", "K"));
            // With a key, the round trip keeps the original case and spaces.
            Assert.Equal("Senha longa 123", CriptografiaUtil.Descriptografar(CriptografiaUtil.Criptografar("Senha longa 123", "chave"), "chave"));
        }

        [Fact]
        public void Resultados_ToStringComESemCodigo()
        {
            var info = new InfoResult();
            info.SetMensagem("Falhou");
            Assert.False(info.Sucesso);
            Assert.Equal("Falhou", info.ToString());
            info.Codigo = "E1";
            Assert.Equal("(E1) Falhou", info.ToString());
            // A null message marks the result as successful again.
            info.SetMensagem(null);
            Assert.True(info.Sucesso);

            var item = new ItemResult<int>();
            // From copies the code, message and failure state into the generic result.
            item.From(new InfoResult { Codigo = "E2", Mensagem = "Erro", Sucesso = false });
            Assert.Equal("(E2) Erro", item.ToString());
            Assert.False(item.ToInfoResult().Sucesso);
            item.Codigo = null;
            Assert.Equal("Erro", item.ToString());
        }

        /// <summary>
        /// Exposes the protected OnKeyPress so the test can simulate typing.
        /// </summary>
        private class ComboTeste : Controls.ComboEdit
        {
            public void Tecla(char c)
            {
                OnKeyPress(new System.Windows.Forms.KeyPressEventArgs(c));
            }
        }

        [Fact]
        public void ComboEdit_DigitacaoSelecionaItem()
        {
            using (var combo = new ComboTeste { DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList })
            {
                combo.Items.AddRange(new object[] { "Abacaxi", "Amora", "Banana" });
                combo.Tecla('a');
                combo.Tecla('m');
                Assert.Equal("Amora", combo.SelectedItem);
                // A key that matches no item leaves the current selection unchanged.
                combo.Tecla('z');
                Assert.Equal("Amora", combo.SelectedItem);
            }
        }
    }
}
