using System;
using System.Text;
using System.IO;

namespace Garlavel
{
	/// <summary>
	/// Classe que contém métodos úteis para realizar operações com arquivos
	/// </summary>
	public class ArquivoUtil
	{

		/// <summary>
		/// Filled by DiretorioWindowsSystem on first read. Null means it has not been looked up
		/// yet.
		/// </summary>
		private static string fDiretorioWindowsSystem = null;


		/// <summary>
		/// Retorna tamanho de um arquivo
		/// </summary>
		/// <param name="arquivo">Caminho completo para o arquivo</param>
		/// <returns>Tamanho do arquivo</returns>
		public static long GetTamanhoArquivo(string arquivo)
		{
			// FileInfo.Length throws when the file does not exist. Unlike the other helpers,
			// nothing is caught here.
			FileInfo info = new FileInfo(arquivo);
			return info.Length;
		}

		/// <summary>
		/// Retorna tamanho de um arquivo formatado: Bytes, KB, MB, GB, TB, PB, EB
		/// </summary>
		/// <param name="arquivo">Caminho para arquivo</param>
		/// <returns>Tamanho formatado</returns>
		public static string GetTamanhoArquivoFormatado(string arquivo)
		{
			long vTamanhoOriginal = GetTamanhoArquivo(arquivo);
			string[] vFormatacao = new string[] { " Bytes", " KB", " MB", " GB", " TB", " PB", " EB" }; // formatacao

			// Zero is handled separately because the logarithm of zero is negative infinity and
			// cannot become an index.
			if (vTamanhoOriginal == 0)
				return "0" + vFormatacao[0];

			long vTamanhoCalcular = Math.Abs(vTamanhoOriginal);
			// Index is the largest power of 1024 that fits. 1536 bytes gives log ≈ 1.06, so index
			// 1 and "1.5 KB". A long stays below 1024^7, so the index never passes "EB".
			int vFormatacaoIndice = Convert.ToInt32(Math.Floor(Math.Log(vTamanhoCalcular, 1024)));
			double vfNumeroNormalizado = Math.Round(vTamanhoCalcular / Math.Pow(1024, vFormatacaoIndice), 1);

			// The number is turned into text with the current culture, so the decimal separator
			// follows the machine settings.
			return (Math.Sign(vTamanhoOriginal) * vfNumeroNormalizado) + vFormatacao[vFormatacaoIndice];
		}

		/// <summary>
		/// Realiza deleção de arquivo
		/// </summary>
		/// <param name="arquivo">Caminho completo para arquivo</param>
		/// <returns>True caso tenha conseguido realizar a deleção, caso contrário False</returns>
		public static bool Deletar(string arquivo)
		{
			// A missing file counts as deleted, so true is returned when there is nothing to
			// remove.
			bool vConseguiuDeletar = true;
			if (ExisteArquivo(arquivo))
			{
				try
				{
					File.Delete(arquivo);
				}
				catch (Exception)
				{
					vConseguiuDeletar = false;
				}
			}
			return vConseguiuDeletar;
		}


		/// <summary>
		/// Verifica se um diretório existe
		/// </summary>
		/// <param name="path">Caminho para diretorio</param>
		/// <returns>True caso exista, caso contrário False</returns>
		public static bool ExisteDiretorio(string path)
		{
			bool vExisteDiretorio = true;
			try
			{
				vExisteDiretorio = Directory.Exists(path);
			}
			catch (Exception)
			{
				vExisteDiretorio = false;
			}
			return vExisteDiretorio;
		}

		/// <summary>
		/// Escreve em um arquivo
		/// </summary>
		/// <param name="arquivo">Caminho para arquivo</param>
		/// <param name="conteudo">Texto para escrever</param>
		/// <returns>True caso tenha escrito, caso contrário False</returns>
		public static bool WriteAllText(string arquivo, string conteudo)
		{
			bool vConseguiuEscrever = true;
			try
			{
				// Uses Encoding.Default, the same as ReadAllLines, so both helpers agree on the
				// encoding.
				File.WriteAllText(arquivo, conteudo, Encoding.Default);
			}
			catch (Exception)
			{
				vConseguiuEscrever = false;
			}
			return vConseguiuEscrever;
		}

		/// <summary>
		/// Verifica se um arquivo existe
		/// </summary>
		/// <param name="arquivo">Caminho para arquivo</param>
		/// <returns>True caso exista, caso contrário False</returns>
		public static bool ExisteArquivo(string arquivo)
		{
			bool vExisteArquivo = true;
			try
			{
				vExisteArquivo = File.Exists(arquivo);
			}
			catch (Exception)
			{
				vExisteArquivo = false;
			}
			return vExisteArquivo;
		}

		/// <summary>
		/// Move um arquivo
		/// </summary>
		/// <param name="origemArquivo">Caminho para arquivo origem</param>
		/// <param name="destinoArquivo">Caminho para arquivo destino</param>
		/// <returns>True caso tenha conseguido mover, caso contrário False</returns>
		public static bool Mover(string origemArquivo, string destinoArquivo)
		{
			bool vConseguiuMover = true;
			try
			{
				// Any failure, including a destination that already exists, gives false instead of
				// an exception.
				File.Move(origemArquivo, destinoArquivo);
			}
			catch (Exception)
			{
				vConseguiuMover = false;
			}
			return vConseguiuMover;
		}

		/// <summary>
		/// Realiza a leitura de todas as linhas de um arquivo
		/// </summary>
		/// <param name="arquivo">Caminho para arquivo</param>
		/// <returns>Array de linhas caso tenha conseguido ler arquivo, caso contrário retorna nulo</returns>
		public static string[] ReadAllLines(string arquivo)
		{
			string[] vLinhas = null;
			try
			{
				// A failed read returns null, not an empty array, so callers can tell it apart
				// from an empty file.
				vLinhas = File.ReadAllLines(arquivo, Encoding.Default);
			}
			catch (Exception)
			{
				vLinhas = null;
			}
			return vLinhas;
		}

		/// <summary>
		/// Cria uma pasta no caminho informado
		/// </summary>
		public static bool CriarDiretorio(string caminho)
		{
			bool vCriouDiretorio = false;
			try
			{
				DirectoryInfo vInfo = Directory.CreateDirectory(caminho);
				// CreateDirectory also succeeds when the folder already exists. True means the
				// folder is there, not that it is new.
				vCriouDiretorio = vInfo.Exists;
			}
			catch (Exception)
			{
			}
			return vCriouDiretorio;
		}

		public static string DiretorioWindowsSystem
		{
			get
			{
				if (fDiretorioWindowsSystem == null)
				{
					// Looked up once and then reused for the rest of the process.
					fDiretorioWindowsSystem = Environment.GetFolderPath(Environment.SpecialFolder.System);
				}
				return fDiretorioWindowsSystem;
			}
		}

		/// <summary>
		/// Muda o tipo de acesso ao arquivo para normal, desta forma o arquivo
		/// aparecerá em exploradores de arquivos e etc
		/// </summary>
		/// <param name="vCaminho">Caminho do arquivo</param>
		public static void SetAtributoNormal(string vCaminho)
		{
			// Normal replaces all other attributes, so ReadOnly, Hidden and System are cleared as
			// well.
			File.SetAttributes(vCaminho, FileAttributes.Normal);
		}

		/// <summary>
		/// Muda o tipo de acesso ao arquivo para oculto e de sistema, desta
		/// forma o arquivo será como um arquivo do sistema operacional
		/// </summary>
		/// <param name="vCaminho">Caminho do arquivo</param>
		public static void SetAtributoHiddenSystem(string vCaminho)
		{
			// Attributes are overwritten, not added to, so flags such as ReadOnly or Archive are
			// dropped.
			File.SetAttributes(vCaminho, FileAttributes.Hidden | FileAttributes.System);
		}
	}
}
