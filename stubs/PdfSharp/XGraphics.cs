// Stand-in for PDFsharp's GDI+ build (namespaces PdfSharp, PdfSharp.Drawing and PdfSharp.Pdf), which is
// not served here: the served PDFsharp is the Core build, without the System.Drawing overloads
// (RectangleF, PointF, Brush) that GridImprimir and GridImprimirSSDBGRID call, and with no fonts
// on Linux. It writes A4 pages with text in the PDF's standard fonts and lines; only the members
// src/ calls.

using System;
using System.Drawing;
using System.Text;
using PdfSharp.Pdf;

namespace PdfSharp.Drawing
{
    #region Tipos auxiliares

    public enum XStringAlignment
    {
        Near,
        Center,
        Far
    }

    /// <summary>
    /// Formato do texto: alinhamento horizontal no retângulo (o texto fica sempre no topo)
    /// </summary>
    public class XStringFormat
    {
        public XStringAlignment Alignment { get; set; }
    }

    public struct XSize
    {
        public XSize(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public static class XColors
    {
        /// <summary>
        /// Returns a System.Drawing.Color, where PDFsharp's XColors gives an XColor; pens and
        /// brushes here take Color.
        /// </summary>
        public static Color Black
        {
            get { return Color.Black; }
        }
    }

    public class XPen
    {
        public XPen(Color color, double width)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; private set; }
        public double Width { get; private set; }
    }

    /// <summary>
    /// Pincel de cor sólida; aceita também um System.Drawing.Brush (SolidBrush, ou preto)
    /// </summary>
    public class XBrush
    {
        public XBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }

        public static implicit operator XBrush(Brush brush)
        {
            SolidBrush solido = brush as SolidBrush;
            return new XBrush(solido != null ? solido.Color : Color.Black);
        }
    }

    public static class XBrushes
    {
        public static XBrush Black
        {
            get { return new XBrush(Color.Black); }
        }
    }

    #endregion

    #region XFont

    /// <summary>
    /// Fonte padrão do PDF (não embutida): Times-Roman para as famílias "Times...",
    /// Courier para "Courier..." e Helvetica para as demais; tamanho em pontos.
    /// </summary>
    public class XFont
    {
        // Larguras (1/1000 do tamanho) dos códigos 32 a 255 da WinAnsiEncoding
        const string LARGURAS_TIMES = "250,333,408,500,500,833,778,180,333,333,500,564,250,333,250,278,500,500,500,500,500,500,500,500,500,500,278,278,564,564,564,444,921,722,667,667,722,611,556,722,722,333,389,722,611,889,722,722,556,722,667,556,611,722,722,944,722,722,611,333,278,333,469,500,333,444,500,444,500,444,333,500,500,278,278,500,278,778,500,500,500,500,333,389,278,500,500,722,500,500,444,480,200,480,541,0,500,0,333,500,444,1000,500,500,333,1000,556,333,889,0,611,0,0,333,333,444,444,350,500,1000,333,980,389,333,722,0,444,722,250,333,500,500,500,500,200,500,333,760,276,333,564,333,760,333,400,564,300,300,333,500,453,250,333,300,310,333,750,750,750,444,722,722,722,722,722,722,889,667,611,611,611,611,333,333,333,333,722,722,722,722,722,722,722,564,722,722,722,722,722,722,556,500,444,444,444,444,444,444,667,444,444,444,444,444,278,278,278,278,500,500,500,500,500,500,500,564,500,500,500,500,500,500,500,500";
        const string LARGURAS_HELVETICA = "278,278,355,556,556,889,667,191,333,333,389,584,278,333,278,278,556,556,556,556,556,556,556,556,556,556,278,278,584,584,584,556,1015,667,667,722,722,667,611,778,722,278,500,667,556,833,722,778,667,778,722,667,611,722,667,944,667,667,611,278,278,278,469,556,333,556,556,500,556,556,278,556,556,222,222,500,222,833,556,556,556,556,333,500,278,556,500,722,500,500,500,334,260,334,584,0,556,0,222,556,333,1000,556,556,333,1000,667,333,1000,0,611,0,0,222,222,333,333,350,556,1000,333,1000,500,333,944,0,500,667,278,333,556,556,556,556,260,556,333,737,370,333,584,333,737,333,400,584,333,333,333,556,537,278,333,333,365,333,834,834,834,611,667,667,667,667,667,667,1000,722,667,667,667,667,278,278,278,278,722,722,778,778,778,778,778,584,778,722,722,722,722,667,667,611,556,556,556,556,556,556,889,500,556,556,556,556,278,278,278,278,556,556,556,556,556,556,556,584,611,556,556,556,556,500,556,500";

        // Altura da linha e topo até a linha de base, em frações do tamanho
        const double ALTURA_LINHA = 1.15, ASCENDENTE = 0.89;

        // Códigos 128 a 159 da WinAnsiEncoding
        const string ESPECIAIS = "\u20ac\0\u201a\u0192\u201e\u2026\u2020\u2021\u02c6\u2030\u0160\u2039\u0152\0\u017d\0\0\u2018\u2019\u201c\u201d\u2022\u2013\u2014\u02dc\u2122\u0161\u203a\u0153\0\u017e\u0178";

        int[] fLarguras;

        public XFont(string familyName, double emSize)
        {
            Name = familyName;
            Size = emSize;
            string nome = (familyName ?? String.Empty).ToLowerInvariant();
            if (nome.StartsWith("times"))
                BaseFont = "Times-Roman";
            else if (nome.StartsWith("courier"))
                BaseFont = "Courier";
            else
                BaseFont = "Helvetica";
            if (BaseFont != "Courier")
                fLarguras = Array.ConvertAll((BaseFont == "Times-Roman" ? LARGURAS_TIMES : LARGURAS_HELVETICA).Split(','), int.Parse);
        }

        public string Name { get; private set; }
        public double Size { get; private set; }

        internal string BaseFont { get; private set; }

        internal double Altura
        {
            get { return Size * ALTURA_LINHA; }
        }

        internal double Ascendente
        {
            get { return Size * ASCENDENTE; }
        }

        /// <summary>
        /// O texto nos códigos da WinAnsiEncoding ('?' para o que ela não tem)
        /// </summary>
        internal static byte[] Codificar(string texto)
        {
            byte[] codigos = new byte[texto.Length];
            for (int i = 0; i < texto.Length; i++)
            {
                char c = texto[i];
                int especial = ESPECIAIS.IndexOf(c);
                if (c < 32)
                    codigos[i] = 32;
                else if (c < 127 || (c >= 160 && c <= 255))
                    codigos[i] = (byte)c;
                else if (especial >= 0)
                    codigos[i] = (byte)(128 + especial);
                else
                    codigos[i] = (byte)'?';
            }
            return codigos;
        }

        internal double Largura(byte[] codigos)
        {
            double total = 0;
            foreach (byte b in codigos)
                total += fLarguras == null ? 600 : b < 32 ? 0 : fLarguras[b - 32];
            return total * Size / 1000;
        }
    }

    #endregion

    #region XGraphics

    /// <summary>
    /// Desenha numa página PDF, em pontos, com a origem no canto superior esquerdo
    /// </summary>
    public class XGraphics
    {
        /// <summary>
        /// There is no Dispose: each call writes straight into the page's content, unlike
        /// PDFsharp's XGraphics, which implements IDisposable.
        /// </summary>
        PdfPage fPagina;

        XGraphics(PdfPage page)
        {
            fPagina = page;
        }

        public static XGraphics FromPdfPage(PdfPage page)
        {
            return new XGraphics(page);
        }

        public XSize MeasureString(string text, XFont font)
        {
            // Height is always 1.15 times the size for every font, where PDFsharp takes the line
            // spacing from the font's own metrics.
            return new XSize(font.Largura(XFont.Codificar(text ?? String.Empty)), font.Altura);
        }

        /// <summary>
        /// Escreve o texto numa linha no topo do retângulo, com o alinhamento do formato, recortado no retângulo
        /// </summary>
        public void DrawString(string text, XFont font, XBrush brush, RectangleF layoutRectangle, XStringFormat format = null)
        {
            if (String.IsNullOrEmpty(text))
                return;
            byte[] codigos = XFont.Codificar(text);
            double largura = font.Largura(codigos);
            double x = layoutRectangle.Left;
            XStringAlignment alinhamento = format == null ? XStringAlignment.Near : format.Alignment;
            if (alinhamento == XStringAlignment.Center)
                x += (layoutRectangle.Width - largura) / 2;
            else if (alinhamento == XStringAlignment.Far)
                x += layoutRectangle.Width - largura;

            StringBuilder s = new StringBuilder("(");
            foreach (byte b in codigos)
            {
                if (b == '(' || b == ')' || b == '\\')
                    s.Append('\\').Append((char)b);
                else if (b >= 128)
                    s.Append('\\').Append(Convert.ToString(b, 8));
                else
                    s.Append((char)b);
            }
            s.Append(")");

            StringBuilder c = fPagina.Conteudo;
            c.AppendFormat("q {0} {1} {2} {3} re W n\n", N(layoutRectangle.Left), N(fPagina.Height - layoutRectangle.Bottom), N(layoutRectangle.Width), N(layoutRectangle.Height));
            c.AppendFormat("{0} rg BT /{1} {2} Tf {3} {4} Td {5} Tj ET Q\n", Cor(brush.Color), fPagina.Documento.Fonte(font.BaseFont), N(font.Size),
                N(x), N(fPagina.Height - layoutRectangle.Top - font.Ascendente), s);
        }

        public void DrawLine(XPen pen, PointF pt1, PointF pt2)
        {
            fPagina.Conteudo.AppendFormat("{0} RG {1} w {2} {3} m {4} {5} l S\n", Cor(pen.Color), N(pen.Width),
                N(pt1.X), N(fPagina.Height - pt1.Y), N(pt2.X), N(fPagina.Height - pt2.Y));
        }

        static string Cor(Color cor)
        {
            return String.Format("{0} {1} {2}", N(cor.R / 255.0), N(cor.G / 255.0), N(cor.B / 255.0));
        }

        static string N(double valor)
        {
            return PdfDocument.Numero(valor);
        }
    }

    #endregion
}
