namespace Garlavel
{
	public class InfoResult : IResult
	{
		public InfoResult()
		{
			Sucesso = true;
		}

		public string Codigo { get; set; }

		public string Mensagem { get; set; }

		public bool Sucesso { get; set; }

		/// <summary>
		/// A non-empty message marks the result as failed, and an empty or null one marks it as
		/// successful. The constructor starts it as successful.
		/// </summary>
		public void SetMensagem(string value)
		{
			Mensagem = value;
			Sucesso = string.IsNullOrEmpty(value);
		}

		public override string ToString()
		{
			if (string.IsNullOrEmpty(Codigo))
				return Mensagem;
			else
				return $"({Codigo}) {Mensagem}";
		}
	}
}
