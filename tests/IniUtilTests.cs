/*
 * Checks that IniUtil writes and reads back strings, typed values and yes/no flags, keeps sections
 * separate and returns the last user id. Each test works on its own uniquely named file and
 * deletes it in a finally block.
 */
using System;
using System.IO;
using Xunit;

namespace Garlavel.Tests
{
  public class IniUtilTests
  {
    // IniUtil grava em <raiz do temp>/Temp: cada teste usa um arquivo proprio, apagado no fim
    private static IniUtil NovoIni(out string arquivo)
    {
      string pasta = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "Temp");
      Directory.CreateDirectory(pasta);
      string nome = "GarlavelTeste" + Guid.NewGuid().ToString("N") + ".ini";
      // The full path is built here only so the test can delete the file, because IniUtil is given
      // just the name.
      arquivo = Path.Combine(pasta, nome);
      return new IniUtil(nome);
    }

    [Fact]
    public void GravaELeValores()
    {
      string arquivo;
      IniUtil ini = NovoIni(out arquivo);
      try
      {
        ini.WriteProfile("Geral", "Nome", "João");
        // Writing the same key again must replace the value, accented text included.
        ini.WriteProfile("Geral", "Nome", "José Ação");
        Assert.Equal("José Ação", ini.ReadString("Geral", "Nome", "x"));
        // A missing key returns the default that was passed in.
        Assert.Equal("padrão", ini.ReadString("Geral", "Falta", "padrão"));
        Assert.Equal("padrão", ini.Read("Geral", "Falta", "padrão"));

        ini.Write("Geral", "Inteiro", 42);
        ini.Write("Geral", "Decimal", 3.75m);
        ini.Write("Geral", "Logico", true);
        Assert.Equal(42, ini.Read<int>("Geral", "Inteiro"));
        Assert.Equal(3.75m, ini.Read<decimal>("Geral", "Decimal"));
        Assert.True(ini.Read<bool>("Geral", "Logico"));

        ini.WriteSinNao("Geral", "Sim", true);
        ini.WriteSinNao("Geral", "Nao", false);
        Assert.True(ini.ReadSinNao("Geral", "Sim"));
        Assert.False(ini.ReadSinNao("Geral", "Nao"));

        ini.WriteProfile("Outra", "Nome", "Maria");
        Assert.Equal("Maria", ini.ReadString("Outra", "Nome"));
        // "Inteiro" exists only in Geral, so reading it from Outra gives the empty string.
        Assert.Equal("", ini.ReadString("Outra", "Inteiro"));
        Assert.Equal("José Ação", ini.ReadString("Geral", "Nome"));
      }
      finally
      {
        File.Delete(arquivo);
      }
    }

    [Fact]
    public void BuscaUltimoUsuario()
    {
      string arquivo;
      IniUtil ini = NovoIni(out arquivo);
      try
      {
        // With no "Usuario" entry in the Operação section, the result is -1. After "17" is written
        // there, it reads back as the number 17.
        Assert.Equal(-1, ini.BuscarUltimoUsuario());
        ini.WriteProfile("Operação", "Usuario", "17");
        Assert.Equal(17, ini.BuscarUltimoUsuario());
      }
      finally
      {
        File.Delete(arquivo);
      }
    }
  }
}
