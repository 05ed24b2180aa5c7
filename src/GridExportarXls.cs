/*
 * Produces an Excel file from a DataGridView in two stages. First it exports the grid to a
 * temporary HTML file with GridExportarHtml. Then it opens that file in Excel through late-bound
 * COM, sets number formats per column, adds borders to the data area and names the sheet. Finally
 * it saves to the target path. The temporary files are deleted afterwards, and GetRange maps
 * column positions to Excel letters.
 */
namespace Garlavel
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Windows.Forms;

  public class GridExportarXls
  {
    private DataGridView fGrid;


    public GridExportarXls(DataGridView grid)
    {
      this.fGrid = grid;
    }

    public bool Exportar(string linha1, string linha2, string linha3, string arquivo)
    {
      bool ret = false;

      // GetTempFileName creates an empty file. Appending .html gives a second path, and both files
      // are deleted at the end.
      var temp = Path.GetTempFileName() + ".html";

      // This call is outside the try, so an HTML export failure reaches the caller instead of
      // returning false.
      new GridExportarHtml(fGrid).Exportar(linha1, linha2, linha3, temp);

      object excel = null;
      object workbooks = null;
      object workbook = null;

      try
      {
        System.Type type = System.Type.GetTypeFromProgID("Excel.Application");
        excel = Activator.CreateInstance(type);
        // Turning off DisplayAlerts stops Excel from showing prompts, such as when SaveAs
        // overwrites an existing file.
        type.InvokeMember("DisplayAlerts", System.Reflection.BindingFlags.SetProperty, null, excel, new object[] { false });

        workbooks = type.InvokeMember("Workbooks", System.Reflection.BindingFlags.GetProperty, null, excel, null);
        workbooks.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, workbooks, new object[] { temp });
        workbook = type.InvokeMember("ActiveWorkbook", System.Reflection.BindingFlags.GetProperty, null, excel, null);

        //Ajusta o tipo da coluna para o Excel interpretar corretamente os valores.
        var cols = new List<DataGridViewColumn>();

        // This repeats the visible-column selection used by GridExportarHtml, so position i
        // matches sheet column i.
        for (int i = 0; i < this.fGrid.ColumnCount; i++)
        {
          if (this.fGrid.Columns[i].Visible)
          {
            cols.Add(this.fGrid.Columns[i]);
          }
        }

        object range = null;
        string rangeLetter = null;

        for (int i = 0; i < cols.Count; i++)
        {
          var col = cols[i];

          rangeLetter = GetRange(i);
          // Builds a whole-column reference. For example, position 2 gives "C:C".
          rangeLetter = rangeLetter + ":" + rangeLetter;

          // && binds tighter than ||, so the test is "contains #0." or "contains neither / nor %".
          // Date-like and percent formats are left as Excel read them. Numeric formats get a
          // number format and width 12. Anything else, including an empty format, becomes text
          // ("@").
          if (col.DefaultCellStyle.Format.Contains("#0.") || !col.DefaultCellStyle.Format.Contains("/") && !col.DefaultCellStyle.Format.Contains("%"))
          {

            range = type.InvokeMember("Range", System.Reflection.BindingFlags.GetProperty, null, excel, new object[] { rangeLetter });


            if (col.DefaultCellStyle.Format.Contains("#0."))
            {
              // Negative values are shown in parentheses.
              var format = "#,##0.00_);(#,##0.00)";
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
        rangeLetter = "A4:" + GetRange(cols.Count - 1) + (this.fGrid.Rows.Count + 4);

        range = type.InvokeMember("Range", System.Reflection.BindingFlags.GetProperty, null, excel, new object[] { rangeLetter });
        var range2 = range.GetType().InvokeMember("Borders", System.Reflection.BindingFlags.GetProperty, null, range, null);
        range2.GetType().InvokeMember("LineStyle", System.Reflection.BindingFlags.SetProperty, null, range2, new object[] { 0 });
        range2.GetType().InvokeMember("Value", System.Reflection.BindingFlags.SetProperty, null, range2, new object[] { true });

        // Trata nome da planilha
        var sheet = workbook.GetType().InvokeMember("ActiveSheet", System.Reflection.BindingFlags.GetProperty, null, workbook, null);
        // If Excel rejects the parent's text as a sheet name, "Relatório" is tried. A second
        // failure is ignored, and the sheet keeps its name.
        try
        {
          sheet.GetType().InvokeMember("Name", System.Reflection.BindingFlags.SetProperty, null, sheet, new object[] { this.fGrid.Parent.Text });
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

        // Finaliza
        workbook.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, workbook, null);
        type.InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, excel, null);

        excel = null;

        ret = true;
      }
      catch (Exception)
      {
        excel = null;
        ret = false;
      }

      // Deleta os arquivos temporarios (o html e o vazio de GetTempFileName)
      ArquivoUtil.Deletar(temp);
      // Removing the extension gives back the path of the empty file that GetTempFileName created.
      // For example, "tmpA1.tmp.html" becomes "tmpA1.tmp".
      ArquivoUtil.Deletar(Path.ChangeExtension(temp, null));

      return ret;
    }

    /// <summary>
    /// Maps a zero-based position to Excel letters. 0 gives A, 25 gives Z, 26 gives AA (rest 0, div
    /// 1), 27 gives AB and 52 gives BA. Two letters cover positions up to 701 (ZZ).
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
