/*
 * Produces an Excel file from an AxSSDBGrid. It exports the grid to Temp.html next to the target
 * through a generated template, adds optional footer lines to that HTML, then opens it in Excel
 * through late-bound COM. In Excel it formats the visible columns, adds borders, names the sheet
 * and saves to the target. Each stage runs only while retorno is still true. The template is
 * deleted right after the export. The workbook is closed, Excel is quit and Temp.html is deleted
 * in a finally once the Excel stage starts.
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

  public class GridExportarXlsSSDBGRID
  {
    private AxSSDBGrid fGrid;
    private HostInfo fHostInfo;


    public GridExportarXlsSSDBGRID(AxSSDBGrid grid, HostInfo hostInfo)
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
      sbTemplate.AppendLine($@"{this.fHostInfo.LicNomeFilial }  - Garlavel - Gestão Comercial Versão {this.fHostInfo.LicVersao} - {DateTime.Now.ToString("dd/MM/yyyy HH:mm")}<BR>");
      sbTemplate.AppendLine($@"{this.fGrid.Parent.Text} [{{SSREPLACE CAPTION}}]<BR>");
      sbTemplate.AppendLine(@"<BR>");
      sbTemplate.AppendLine(@"{SSREPLACE TABLE GRPHEAD COLHEAD DATA B U EM STRIKE SIZE COLOR BGCOLOR ALIGN LEVELS}");
      sbTemplate.AppendLine("</FONT></FONT>");
      sbTemplate.AppendLine("</BODY>");
      sbTemplate.AppendLine("</HTML>");

      string template = Path.Combine(Path.GetDirectoryName(arquivo), "Template.html");
      // Temp.html is a fixed name in the target's folder, and any existing file with that name is
      // overwritten.
      string tempHtml = Path.Combine(Path.GetDirectoryName(arquivo), "Temp.html");


      try
      {
        File.WriteAllText(template, sbTemplate.ToString(), Encoding.Default);

        // The grid writes only the intermediate HTML. The target file is created later by Excel's
        // SaveAs.
        fGrid.Export(Constants_ExportType.ssExportTypeHTML, (Constants_ExportFlags)263, tempHtml, template);
      }
      catch (Exception)
      {
        // A failed export skips the footer and Excel stages, so the method returns false.
        retorno = false;
      }
      finally
      {
        ArquivoUtil.Deletar(template);
      }

      // This step is outside any try, so a read or write error here reaches the caller.
      if (retorno && rodapes != null && rodapes.Length > 0)
      {
        var textoHtml = File.ReadAllLines(tempHtml, Encoding.Default);
        var novoTextoHtml = new List<string>();
        for (int i = 0; i < textoHtml.Length; i++)
        {
          // Looks for the same marker line written into the template. It is replaced by "<BR>",
          // one line per footer and a single "</FONT>".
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
          File.WriteAllLines(tempHtml, novoTextoHtml.ToArray(), Encoding.Default);
        }
      }

      if (retorno == true)
      {
        object excel = null;
        object workbooks = null;
        object workbook = null;

        try
        {
          System.Type type = System.Type.GetTypeFromProgID("Excel.Application");
          excel = Activator.CreateInstance(type);
          type.InvokeMember("DisplayAlerts", System.Reflection.BindingFlags.SetProperty, null, excel, new object[] { false });

          workbooks = type.InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty, null, excel, null);
          workbooks.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, workbooks, new object[] { tempHtml });
          workbook = type.InvokeMember("ActiveWorkbook", System.Reflection.BindingFlags.GetProperty, null, excel, null);

          //Ajusta o tipo da coluna para o Excel interpretar corretamente os valores.
          List<int> cols = new List<int>();

          // The grid's own column indexes of the visible columns are stored. Formats are read
          // through idx, while the sheet column comes from position i.
          for (int i = 0; i < fGrid.Cols; i++)
          {
            if (fGrid.Columns[i].Visible)
            {
              cols.Add(i);
            }
          }

          object range = null;
          string rangeLetter = null;

          for (int i = 0; i < cols.Count; i++)
          {
            var idx = cols[i];

            rangeLetter = GetRange(i);
            rangeLetter = rangeLetter + ":" + rangeLetter;

            // && binds tighter than ||. Columns with "#0." get a number format and width 12,
            // columns without "/" or "%" become text, and the rest are left as Excel read them.
            if (fGrid.Columns[idx].NumberFormat.Contains("#0.") || !fGrid.Columns[idx].NumberFormat.Contains("/") && !fGrid.Columns[idx].NumberFormat.Contains("%"))
            {

              range = type.InvokeMember("Range", System.Reflection.BindingFlags.GetProperty, null, excel, new object[] { rangeLetter });


              if (fGrid.Columns[idx].NumberFormat.Contains("#0."))
              {
                // Unlike the DataGridView version, this format has no parenthesized negative
                // section.
                var format = "###,##0.00";
                range.GetType().InvokeMember("NumberFormat", System.Reflection.BindingFlags.SetProperty, null, range, new object[] { format });
                range.GetType().InvokeMember("ColumnWidth", System.Reflection.BindingFlags.SetProperty, null, range, new object[] { 12 });
              }
              else
              {
                range.GetType().InvokeMember("NumberFormat", System.Reflection.BindingFlags.SetProperty, null, range, new object[] { "@" });
              }
            }
          }

          // Cria borda para todas as células
          rangeLetter = "A4:" + GetRange(cols.Count - 1) + (fGrid.Rows + 4 + (fGrid.Groups.Count > 0 ? 1 : 0));

          range = type.InvokeMember("Range", System.Reflection.BindingFlags.GetProperty, null, excel, new object[] { rangeLetter });
          var range2 = range.GetType().InvokeMember("Borders", System.Reflection.BindingFlags.GetProperty, null, range, null);
          range2.GetType().InvokeMember("LineStyle", System.Reflection.BindingFlags.SetProperty, null, range2, new object[] { 0 });
          range2.GetType().InvokeMember("Value", System.Reflection.BindingFlags.SetProperty, null, range2, new object[] { true });

          // Trata nome da planilha
          var sheet = workbook.GetType().InvokeMember("ActiveSheet", System.Reflection.BindingFlags.GetProperty, null, workbook, null);
          // If Excel rejects the parent's text as a sheet name, "Relatório" is tried. A second
          // failure is ignored.
          try
          {
            sheet.GetType().InvokeMember("Name", System.Reflection.BindingFlags.SetProperty, null, sheet, new object[] { fGrid.Parent.Text });
          }
          catch (Exception)
          {
            try
            {
              sheet.GetType().InvokeMember("Name", System.Reflection.BindingFlags.SetProperty, null, sheet, new object[] { "Relatório" });
            }
            catch (Exception)
            {

            }
          }

          // Grava o Excel
          workbook.GetType().InvokeMember("SaveAs", System.Reflection.BindingFlags.InvokeMethod, null, workbook, new object[] { arquivo, -4143 });
        }
        catch (Exception)
        {
          // A COM failure returns false, and the finally still runs.
          retorno = false;
        }
        finally
        {
          // Finaliza
          if (workbook != null)
          {
            workbook.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, workbook, null);
          }
          if (excel != null)
          {
            excel.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, excel, null);
          }

          // Deleta o arquivo temporario
          ArquivoUtil.Deletar(tempHtml);

          excel = null;
        }
      }

      return retorno;
    }

    /// <summary>
    /// Maps a zero-based position to Excel letters. 0 gives A, 26 gives AA and 52 gives BA. Two
    /// letters cover positions up to 701 (ZZ).
    /// </summary>
    private string GetRange(int column)
    {
      int resto = column % 26;
      int div = (column - resto) / 26;

      string retorno = string.Empty;
      if (div > 0)
      {
        retorno += Convert.ToChar(65 + div - 1).ToString();
      }
      retorno += Convert.ToChar(65 + resto).ToString();

      return retorno;
    }
  }
}
