/*
 * A plain data holder with settable properties and no behavior: integers Codigo and TemaGarlavel,
 * strings Nome and Senha, and seven bool flags.
 */
namespace Garlavel
{
  public class FuncionarioInfo
  {
    public int Codigo { get; set; }
    public string Nome { get; set; }
    public string Senha { get; set; }
    public bool SenhaOk { get; set; }
    public bool Flag { get; set; }
    public bool Gerencia { get; set; }
    public bool Vendedor { get; set; }
    public bool Menos { get; set; }
    public int TemaGarlavel { get; set; }
    public bool Mestre { get; set; }
  }
}
