// Stand-in for PDFsharp's PdfDocument and PdfPage (see XGraphics.cs).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PdfSharp
{
    /// <summary>
    /// Orientação da página
    /// </summary>
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }
}

namespace PdfSharp.Pdf
{
    /// <summary>
    /// Documento PDF: páginas A4 com texto nas fontes padrão do PDF e linhas
    /// </summary>
    public class PdfDocument
    {
        #region Variaveis

        List<PdfPage> fPaginas = new List<PdfPage>();
        List<string> fFontes = new List<string>();

        #endregion

        #region Páginas

        /// <summary>
        /// Acrescenta uma página A4, com a orientação da página anterior (a primeira, retrato)
        /// </summary>
        public PdfPage AddPage()
        {
            PdfPage page = new PdfPage();
            if (fPaginas.Count > 0)
                page.Orientation = fPaginas[fPaginas.Count - 1].Orientation;
            page.Documento = this;
            fPaginas.Add(page);
            return page;
        }

        /// <summary>
        /// Nome do recurso (/F1, /F2...) de uma fonte padrão do PDF
        /// </summary>
        internal string Fonte(string baseFont)
        {
            int i = fFontes.IndexOf(baseFont);
            if (i < 0)
            {
                fFontes.Add(baseFont);
                i = fFontes.Count - 1;
            }
            return "F" + (i + 1);
        }

        #endregion

        #region Gravação

        /// <summary>
        /// Grava o documento no arquivo
        /// </summary>
        public void Save(string path)
        {
            File.WriteAllBytes(path, Gerar());
        }

        byte[] Gerar()
        {
            // Objetos: 1 catálogo, 2 páginas, as fontes, e para cada página a página e seu conteúdo
            int primeiraPagina = 3 + fFontes.Count;
            List<byte[]> objetos = new List<byte[]>();
            StringBuilder kids = new StringBuilder();
            StringBuilder fontes = new StringBuilder();
            for (int i = 0; i < fPaginas.Count; i++)
                kids.AppendFormat("{0} 0 R ", primeiraPagina + i * 2);
            for (int i = 0; i < fFontes.Count; i++)
                fontes.AppendFormat("/F{0} {1} 0 R ", i + 1, 3 + i);

            objetos.Add(Latin1("<< /Type /Catalog /Pages 2 0 R >>"));
            objetos.Add(Latin1(String.Format("<< /Type /Pages /Kids [ {0}] /Count {1} >>", kids, fPaginas.Count)));
            foreach (string f in fFontes)
                objetos.Add(Latin1(String.Format("<< /Type /Font /Subtype /Type1 /BaseFont /{0} /Encoding /WinAnsiEncoding >>", f)));
            for (int i = 0; i < fPaginas.Count; i++)
            {
                PdfPage page = fPaginas[i];
                objetos.Add(Latin1(String.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << {2}>> >> /Contents {3} 0 R >>",
                    Numero(page.Width), Numero(page.Height), fontes, primeiraPagina + i * 2 + 1)));
                byte[] conteudo = Latin1(page.Conteudo.ToString());
                objetos.Add(Concatenar(Latin1(String.Format("<< /Length {0} >>\nstream\n", conteudo.Length)), conteudo, Latin1("\nendstream")));
            }

            using (MemoryStream ms = new MemoryStream())
            {
                Escrever(ms, Latin1("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n"));
                long[] posicoes = new long[objetos.Count];
                for (int i = 0; i < objetos.Count; i++)
                {
                    posicoes[i] = ms.Position;
                    Escrever(ms, Latin1(String.Format("{0} 0 obj\n", i + 1)));
                    Escrever(ms, objetos[i]);
                    Escrever(ms, Latin1("\nendobj\n"));
                }
                long xref = ms.Position;
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("xref\n0 {0}\n0000000000 65535 f\r\n", objetos.Count + 1);
                foreach (long p in posicoes)
                    sb.AppendFormat("{0:D10} 00000 n\r\n", p);
                sb.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objetos.Count + 1, xref);
                Escrever(ms, Latin1(sb.ToString()));
                return ms.ToArray();
            }
        }

        static void Escrever(Stream s, byte[] b)
        {
            s.Write(b, 0, b.Length);
        }

        static byte[] Concatenar(params byte[][] partes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                foreach (byte[] b in partes)
                    Escrever(ms, b);
                return ms.ToArray();
            }
        }

        internal static byte[] Latin1(string s)
        {
            return Encoding.GetEncoding(28591).GetBytes(s);
        }

        /// <summary>
        /// Número no formato do PDF (ponto decimal, até 3 casas)
        /// </summary>
        internal static string Numero(double valor)
        {
            return valor.ToString("0.###", CultureInfo.InvariantCulture);
        }

        #endregion
    }

    /// <summary>
    /// Página A4 de um PdfDocument; medidas em pontos (1/72 pol.)
    /// </summary>
    public class PdfPage
    {
        const double A4_LARGURA = 595.276, A4_ALTURA = 841.89;

        StringBuilder fConteudo = new StringBuilder();
        PdfTrimMargins fTrimMargins = new PdfTrimMargins();

        /// <summary>
        /// Internal: pages come only from AddPage(), while PDFsharp also has a public PdfPage
        /// constructor and AddPage and InsertPage overloads taking a page.
        /// </summary>
        internal PdfPage()
        {
        }

        public PageOrientation Orientation { get; set; }

        /// <summary>
        /// Always A4: width and height only follow Orientation and cannot be set, unlike PDFsharp's
        /// PdfPage, whose Width, Height and Size can.
        /// </summary>
        public double Width
        {
            get { return Orientation == PageOrientation.Portrait ? A4_LARGURA : A4_ALTURA; }
        }

        public double Height
        {
            get { return Orientation == PageOrientation.Portrait ? A4_ALTURA : A4_LARGURA; }
        }

        public PdfTrimMargins TrimMargins
        {
            get { return fTrimMargins; }
        }

        internal PdfDocument Documento { get; set; }

        /// <summary>
        /// Operadores do conteúdo da página (texto, em caracteres de 0 a 255)
        /// </summary>
        internal StringBuilder Conteudo
        {
            get { return fConteudo; }
        }
    }

    /// <summary>
    /// Margens de corte da página (em pontos; zero)
    /// </summary>
    public class PdfTrimMargins
    {
        public double Top { get; set; }
    }
}
