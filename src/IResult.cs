namespace Garlavel
{
  /// <summary>
  /// Resultado de uma operação.
  /// </summary>
  public interface IResult
  {
    string Codigo { get; set; }

    string Mensagem { get; set; }

    bool Sucesso { get; set; }
  }
}
