// Stand-in for Microsoft SQL Server, used because SQL Server can't be had on this machine:
// runs ServidorTds from the command line.
namespace Garlavel.Stubs.SqlServer
{
  #region Usings

  using System;
  using System.Threading;

  #endregion

  internal static class Programa
  {
    #region Methods

    /// <summary>
    /// --porta N --banco arquivo.db; sem eles, GARLAVEL_SQL_PORTA e GARLAVEL_SQL_BANCO (padrões 14330 e garlavel.db).
    /// </summary>
    private static int Main(string[] args)
    {
      string porta = Environment.GetEnvironmentVariable("GARLAVEL_SQL_PORTA");
      string banco = Environment.GetEnvironmentVariable("GARLAVEL_SQL_BANCO");
      for (int i = 0; i + 1 < args.Length; i++)
      {
        if (args[i] == "--porta")
        {
          porta = args[++i];
        }
        else if (args[i] == "--banco")
        {
          banco = args[++i];
        }
      }
      int numero;
      if (!Int32.TryParse(String.IsNullOrEmpty(porta) ? "14330" : porta, out numero))
      {
        Console.Error.WriteLine("Porta inválida: " + porta);
        return 1;
      }
      using (ServidorTds servidor = new ServidorTds(String.IsNullOrEmpty(banco) ? "garlavel.db" : banco, numero))
      {
        servidor.Iniciar();
        Console.WriteLine(servidor.Porta);
        Console.Out.Flush();
        if (Console.ReadLine() == null)
        {
          Thread.Sleep(Timeout.Infinite);
        }
      }
      return 0;
    }

    #endregion
  }
}
