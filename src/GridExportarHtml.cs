/*
 * Writes the visible columns and all rows of a DataGridView to an HTML file as one table, below
 * three text lines. Exportar builds the whole page in a StringBuilder. GetAlign turns each
 * column's alignment into a td attribute, and HexConverter turns each color into a hex string.
 * Date columns of a DataTable or DataView source are written between single quotes. The page is
 * written to disk in one call at the end. Nothing is caught here, so grid or file errors reach the
 * caller.
 */
namespace Garlavel
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Drawing;
  using System.IO;
  using System.Net;
  using System.Text;
  using System.Windows.Forms;

  public class GridExportarHtml
  {
    private DataGridView fGrid;

    public GridExportarHtml(DataGridView grid)
    {
      this.fGrid = grid;
    }

    public bool Exportar(string linha1, string linha2, string linha3, string arquivo)
    {
      // Columns are taken in index order, not display order, and hidden ones are skipped. The same
      // list drives the header and every row, so the cells line up.
      var cols = new List<DataGridViewColumn>();
      for (int i = 0; i < this.fGrid.ColumnCount; i++)
      {
        if (this.fGrid.Columns[i].Visible)
        {
          cols.Add(this.fGrid.Columns[i]);
        }
      }

      linha1 = WebUtility.HtmlEncode(linha1);
      linha2 = WebUtility.HtmlEncode(linha2);
      linha3 = WebUtility.HtmlEncode(linha3);

      // Encoding happens first, and any line still empty or null becomes a non-breaking space. All
      // three header lines with their breaks are always written.
      if (string.IsNullOrEmpty(linha1))
      {
        linha1 = "&nbsp;";
      }

      if (string.IsNullOrEmpty(linha2))
      {
        linha2 = "&nbsp;";
      }

      if (string.IsNullOrEmpty(linha3))
      {
        linha3 = "&nbsp;";
      }

      var sb = new StringBuilder();
      sb.Append("<html>");
      sb.Append("<head>");
      sb.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
      sb.Append("</head>");
      sb.Append("<body>");
      sb.Append("<font face=\"MS Sans Serif\" size=\"1\">");
      sb.AppendFormat("{0}<br>", linha1);
      sb.AppendFormat("{0}<br>", linha2);
      sb.AppendFormat("{0}<br>", linha3);
      sb.Append("<table bgcolor=\"#f0f0f0\" border=3 cellpadding=3 cellspacing=0>");
      sb.Append("<tr>");

      foreach (DataGridViewColumn col in cols)
      {
        // Header cells take alignment and text color from the column's inherited style. Body cells
        // below use the column's DefaultCellStyle alignment instead.
        sb.AppendFormat("<td{0}><font color=\"{1}\" size=\"1\">", GetAlign(col.InheritedStyle.Alignment), HexConverter(col.InheritedStyle.ForeColor));
        sb.Append(WebUtility.HtmlEncode(col.HeaderText));
        sb.Append("</font></td>");
      }

      sb.Append("</tr>");

      foreach (DataGridViewRow row in fGrid.Rows)
      {
        // The whole row takes the background of its first cell. The cell's own style is checked
        // first, and if that color is empty the inherited style from the row or grid is used.
        var bgColor = row.Cells[0].Style.BackColor;

        if (bgColor.IsEmpty)
        {
          bgColor = row.Cells[0].InheritedStyle.BackColor;
        }

        var bg = HexConverter(bgColor);

        sb.AppendFormat("<tr bgcolor=\"{0}\" >", bg);

        string openQuotes = "";
        string endQuotes = "";

        foreach (DataGridViewColumn col in cols)
        {
          // The quotes are reset for every cell, so a date column does not quote the columns after
          // it.
          openQuotes = "";
          endQuotes = "";

          // The source column is found by DataPropertyName, and only DateTime columns get quotes.
          // DATA_TRANSMISSAO stays unquoted when the row's datadeenvio cell text is empty. For
          // example, a date shown as 05/03/2020 is written as '05/03/2020'.
          if (fGrid.DataSource is DataTable)
          {
            if (((DataTable)fGrid.DataSource).Columns[col.DataPropertyName].DataType.Equals(typeof(DateTime)))
            {
              if (col.DataPropertyName == "DATA_TRANSMISSAO" && row.Cells["datadeenvio"].Value.ToString() == "" )
              {
                              openQuotes = "";
                              endQuotes = ""; 
              }
              else
              {
                 openQuotes = "'";
                 endQuotes = "'";
              }
            }
          }
          else if (fGrid.DataSource is DataView)
          {
            if (((DataView)fGrid.DataSource).Table.Columns[col.DataPropertyName].DataType.Equals(typeof(DateTime)))
            {
              if (col.DataPropertyName == "DATA_TRANSMISSAO" && row.Cells["datadeenvio"].Value.ToString() == "")
              {
                openQuotes = "";
                endQuotes = "";
              }
              else
              {
                openQuotes = "'";
                endQuotes = "'";
              }
            }
          }
                      

          sb.AppendFormat("<td{0}><font color=\"{1}\" size=\"1\">", GetAlign(col.DefaultCellStyle.Alignment), HexConverter(row.Cells[col.Name].InheritedStyle.ForeColor));
          // FormattedValue passes through string.Format, so null becomes an empty string. It is
          // then HTML-encoded, and the quotes are added outside the encoding.
          sb.Append(string.Format("{0}", openQuotes + WebUtility.HtmlEncode(string.Format("{0}", row.Cells[col.Name].FormattedValue)) + endQuotes));
          sb.Append("</font></td>");
        }

        sb.Append("</tr>");
      }

      sb.Append("</table>");
      sb.Append("</font>");
      sb.Append("</body>");
      sb.Append("</html>");

      // Any existing file is overwritten. The method returns true whenever it gets this far.
      File.WriteAllText(arquivo, sb.ToString());

      return true;
    }

    /// <summary>
    /// Returns an attribute with a leading space so it can follow "&lt;td" directly. The three
    /// right variants give RIGHT and the three center variants give CENTER. Left and NotSet give an
    /// empty string, so no attribute is added.
    /// </summary>
    private string GetAlign(DataGridViewContentAlignment align)
    {
      switch (align)
      {
        case DataGridViewContentAlignment.TopRight:
        case DataGridViewContentAlignment.MiddleRight:
        case DataGridViewContentAlignment.BottomRight:
          return " align=\"RIGHT\"";
      }

      switch (align)
      {
        case DataGridViewContentAlignment.TopCenter:
        case DataGridViewContentAlignment.MiddleCenter:
        case DataGridViewContentAlignment.BottomCenter:
          return " align=\"CENTER\"";
      }

      return string.Empty;
    }

    /// <summary>
    /// Produces #RRGGBB in uppercase hex and drops the alpha. For example, Color.FromArgb(240, 240,
    /// 240) gives "#F0F0F0". An exception leaves the result as an empty string.
    /// </summary>
    private string HexConverter(Color c)
    {
      var hex = string.Empty;

      try
      {
         hex = "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
      }
      catch(Exception) 
      {
      }

      return hex;
    }
  }
}
