using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Garlavel
{
	/// <summary>
	/// Describes one mapped property, built by DbTabelaDef from that property's attributes. Tamanho
	/// is -1 when there is no DbTamanhoAttribute, and then nothing is cut.
	/// </summary>
	[ComVisible(false)]
	public class DbCampo
	{
		/// <summary>
		/// Indica se campo foi criado como autoincremento
		/// </summary>
		public bool Autocontador { get; set; }

		/// <summary>
		/// Indica se campo deve ser persistido
		/// </summary>
		public bool Persistir { get; set; }

		/// <summary>
		/// Informações do campo
		/// </summary>
		public System.Reflection.PropertyInfo Info { get; set; }

		/// <summary>
		/// Define se campo que pertence a chave
		/// </summary>
		public DbCampoChaves Chave { get; set; }

		/// <summary>
		/// Nome do campo
		/// </summary>
		public string Nome { get; set; }

		/// <summary>
		/// Tipo de campo
		/// </summary>
		public Type Tipo { get; set; }

		/// <summary>
		/// Tamanho máximo, usado com string. Quando informação tem mais caracteres, corta string
		/// </summary>
		public int Tamanho { get; set; }

	}
}
