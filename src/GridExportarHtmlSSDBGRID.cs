/*
 * Exports an AxSSDBGrid to HTML through the grid's own Export method, which fills a template file
 * written next to the target. The template holds a header line with host license data and the
 * current time, the parent control's caption, and SSREPLACE placeholders that the export expands.
 * If footer lines are given, they replace the template's closing font line in the exported file.
 * Any exception gives false, and the template is deleted in every case.
 */
namespace Garlavel
{
  using AxSSDataWidgets_B;
  using SSDataWidgets_B;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using System.Windows.Forms;

  public class GridExportarHtmlSSDBGRID
  {
    private AxSSDBGrid fGrid;
    private HostInfo fHostInfo;

    public GridExportarHtmlSSDBGRID(AxSSDBGrid grid, HostInfo hostInfo)
    {
      this.fGrid = grid;
      this.fHostInfo = hostInfo;
    }

    public bool Exportar(string arquivo, string[] rodapes = null)
    {
      bool retorno = true;

      StringBuilder sbTemplate = new StringBuilder();
      sbTemplate.AppendLine("<HTML>");
      sbTemplate.AppendLine("<BODY>");
      sbTemplate.AppendLine("<FONT FACE=\"MS Sans Serif\" SIZE=\"1\" >");
      // The timestamp is taken when the call runs, in dd/MM/yyyy HH:mm format.
      sbTemplate.AppendLine($@"{this.fHostInfo.LicNomeFilial }  - Garlavel - Gestão Comercial Versão {this.fHostInfo.LicVersao} - {DateTime.Now.ToString("dd/MM/yyyy HH:mm")}<BR>");
      // The doubled braces in the interpolated string produce a literal {SSREPLACE CAPTION} for
      // the grid to replace.
      sbTemplate.AppendLine($@"{this.fGrid.Parent.Text} [{{SSREPLACE CAPTION}}]<BR>");
      sbTemplate.AppendLine(@"<BR>");
      sbTemplate.AppendLine(@"{SSREPLACE TABLE GRPHEAD COLHEAD DATA B U EM STRIKE SIZE COLOR BGCOLOR ALIGN LEVELS}");
      // This exact line is the marker that the footer step looks for after the export.
      sbTemplate.AppendLine("</FONT></FONT>");
      sbTemplate.AppendLine("</BODY>");
      sbTemplate.AppendLine("</HTML>");

      // The template sits in the target's folder under the fixed name Template.html, overwriting
      // any file with that name.
      string template = Path.Combine(Path.GetDirectoryName(arquivo), "Template.html");

      try
      {
        File.WriteAllText(template, sbTemplate.ToString(), Encoding.Default);

        fGrid.Export(Constants_ExportType.ssExportTypeHTML, (Constants_ExportFlags)263, arquivo, template);

        if (rodapes != null && rodapes.Length > 0)
        {
          var textoHtml = File.ReadAllLines(arquivo, Encoding.Default);
          var novoTextoHtml = new List<string>();
          for (int i = 0; i < textoHtml.Length; i++)
          {
            // The marker line becomes "<BR>", then one line per footer prefixed with a newline,
            // then a single "</FONT>". For example, footers {"A", "B"} give "<BR>", "\nA<BR>",
            // "\nB<BR>", "</FONT>".
            if (textoHtml[i].Trim() == "</FONT></FONT>")
            {
              novoTextoHtml.Add("<BR>");
              foreach (string rodape in rodapes)
              {
                novoTextoHtml.Add($"\n{rodape}<BR>");
              }

              novoTextoHtml.Add("</FONT>");

            }
            else
            {
              novoTextoHtml.Add(textoHtml[i]);
            }

            // The file is rewritten after every line, so the last pass leaves the complete text.
            File.WriteAllLines(arquivo, novoTextoHtml.ToArray(), Encoding.Default);
          }
        }
      }
      catch (Exception)
      {
        // Failures while writing the template, exporting or adding footers all end here.
        retorno = false;
      }
      finally
      {
        ArquivoUtil.Deletar(template);
      }

      return retorno;
    }
  }
}
