/*
 * Provides two reversible string transforms, each done by one private routine with a direction
 * flag. The keyed pair XORs the text with a repeated key and carries the result as hex digits,
 * while the keyless pair shifts character codes by fixed amounts; encrypt and decrypt overloads
 * differ only in the flag they pass.
 */
using System;
using System.Linq;

namespace Garlavel
{
	/// <summary>
	/// Classe que irá realizar criptografia de textos.
	/// </summary>
	public class CriptografiaUtil
	{

		/// <summary>
		/// Criptografa uma string
		/// </summary>
		/// <param name="texto">String</param>
		/// <param name="chave">Chave, senha</param>
		/// <returns>String criptografada</returns>
		public static string Criptografar(string texto, string chave)
		{
			return Criptografar(texto, chave, true);
		}

		/// <summary>
		/// Criptografa uma string
		/// </summary>
		/// <param name="texto">String</param>
		/// <returns>String criptografada</returns>
		public static string Criptografar(string texto)
		{
			return Criptografar(texto, true);
		}

		/// <summary>
		/// Descriptografa uma string
		/// </summary>
		/// <param name="texto">String</param>
		/// <param name="chave">Chave, senha</param>
		/// <returns>String descriptografada</returns>
		public static string Descriptografar(string texto, string chave)
		{
			return Criptografar(texto, chave, false);
		}

		/// <summary>
		/// Descriptografa uma string
		/// </summary>
		/// <param name="texto">String</param>
		/// <returns>String descriptografada</returns>
		public static string Descriptografar(string texto)
		{
			return Criptografar(texto, false);
		}

		/// <summary>
		/// Characters at even indices move by 3 and the others by 17, added when encrypting and
		/// subtracted when decrypting. Only encryption uppercases, so decryption gives back the
		/// uppercase form. Example: "ab" becomes "AB", then 'A'+3 = 'D' and 'B'+17 = 'S', giving
		/// "DS".
		/// </summary>
		private static string Criptografar(string texto, bool criptografar)
		{
			if (string.IsNullOrEmpty(texto))
				return texto;
			if (criptografar)
				texto = texto.ToUpper();
			char[] arr = texto.ToCharArray();
			for (int i = 0; i < arr.Length; i++)
			{
				if (((i + 1) % 2) > 0)
					arr[i] = Convert.ToChar(Convert.ToInt32(arr[i]) + (3 * (criptografar ? 1 : -1)));
				else
					arr[i] = Convert.ToChar(Convert.ToInt32(arr[i]) + (17 * (criptografar ? 1 : -1)));
			}
			return new string(arr);
		}

		private static string Criptografar(string texto, string chave, bool vCriptografar)
		{
			string vRetorno = string.Empty;

			// The key is repeated whole until it is at least as long as the text, so chave[i]
			// exists for every i. Example: key "ab" with a 5-character text becomes "ababab".
			if (chave.Length < texto.Length)
			{
				string vChave = chave;
				while (vChave.Length < texto.Length)
					vChave += chave;

				chave = vChave;
			}

			// Decryption turns the hex pairs back into characters before the XOR, the reverse of
			// encryption, which hex-encodes after it.
			if (!vCriptografar)
				texto = Transforma(texto, true);

			for (int i = 0; i < texto.Length; i++)
			{
				var vTexto = Convert.ToChar(Convert.ToInt32(texto[i]) ^ Convert.ToInt32(chave[i])).ToString();
				vRetorno += vTexto;
			}

			if (vCriptografar)
				vRetorno = Transforma(vRetorno, false);

			return vRetorno;
		}

		/// <summary>
		/// With abrir true, each two-character pair is read as hex digits, high times 16 plus low.
		/// Otherwise each character is written as two hex digits, with a leading "0" for codes up
		/// to 15. Example: code 74 gives "4A", and "4A" reads back as 4*16 + 10 = 74.
		/// </summary>
		private static string Transforma(string texto, bool abrir)
		{
			var vLetraManipulacao = Convert.ToChar(57);
			var vLetraMaior = Convert.ToChar(55);
			var vLetraMenor = Convert.ToChar(48);
			var vLetraMaiorManipulacao = Convert.ToChar(16);
			var vLetraMaiorManipulacaoTransformacao = Convert.ToChar(15);
			Func<string, char> fFirst = t => t.First(),
				fLast = t => t.Last();


			var vRetorno = "";
			char vLetra = '0';

			if (abrir)
			{
				for (int i = 1; i <= texto.Length; i += 2)
				{
					var vLetraTexto = texto.Substring(i - 1, 2);
					char v1 = fFirst(vLetraTexto);
					char v2 = fLast(vLetraTexto);
					vRetorno += (vLetra = (char)((vLetraMaiorManipulacao * (v1 > vLetraManipulacao ?
												(v1 - vLetraMaior) : (v1 - vLetraMenor)) +
												(v2 > vLetraManipulacao ? (v2 - vLetraMaior) : (v2 - vLetraMenor))
												))).ToString();
				}

			}
			else
			{
				for (int i = 1; i <= texto.Length; i++)
				{
					var vLetraTexto = texto.Substring(i - 1, 1);
					vLetra = vLetraTexto[0];
					vRetorno += (vLetra > vLetraMaiorManipulacaoTransformacao ?
								Convert.ToInt32(vLetraTexto[0]).ToString("X")[0].ToString() : "0") +
								Convert.ToInt32(vLetraTexto[0]).ToString("X").Last().ToString();
				}
			}
			return vRetorno;
		}
	}
}
