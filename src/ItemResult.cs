using System;

namespace Garlavel
{
  /// <summary>
  /// Armazena uma informacao e o resultado de uma operacao em um mesmo objeto
  /// </summary>
  /// <typeparam name="T">Tipo da informacao a ser retornada</typeparam>
  public class ItemResult<T> : IDisposable, IResult
  {
    /// <summary>
    /// Indica se o resultado foi sucesso
    /// </summary>
    public bool Sucesso { get; set; }

    /// <summary>
    /// Codigo do resultado
    /// </summary>
    public string Codigo { get; set; }

    /// <summary>
    /// Mensagem informando o resultado
    /// </summary>
    public string Mensagem { get; set; }

    /// <summary>
    /// Objeto contendo as informacoes, se houverem
    /// </summary>
    public T Dados { get; set; }

    public void Dispose()
    {
      if ((Dados != null) && (Dados is IDisposable))
        (Dados as IDisposable).Dispose();
      Dados = default(T);
      // Forces a full collection on every call. Repeated calls are harmless, since Dados is reset.
      GC.Collect();
    }

    public InfoResult ToInfoResult()
    {
      return new InfoResult { Sucesso = this.Sucesso, Codigo = this.Codigo, Mensagem = this.Mensagem };
    }

    /// <summary>
    /// Copies only the status fields; Dados is untouched.
    /// </summary>
    public void From(IResult info)
    {
      Codigo = info.Codigo;
      Mensagem = info.Mensagem;
      Sucesso = info.Sucesso;
    }

    public override string ToString()
    {
      // With Codigo set, gives "(42) Falha".
      if (String.IsNullOrEmpty(Codigo))
        return Mensagem;
      else
        return String.Format("({0}) {1}", Codigo, Mensagem);
    }
  }
}
