/*
 * Keeps the sort column and sort direction chosen for one grid, per numbered layout, and stores
 * them per user through Ex.OrdenacoesV6. SetLayout registers a layout's storage ids and defaults,
 * Carregar reads the saved values back, Ordenar records a header click and writes it out, and
 * Atualizar paints the active column's header. Layout 0 always exists, and every reader falls back
 * to it when CurrentLayout points past the list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AxSSDataWidgets_B;
using XtremeCommandBars;

namespace Garlavel
{
    public class ClassOrdemGrid
    {
        #region Cabeçalho e parâmetros

        /// <summary>
        /// Atualizar recolors this grid's headers, so it must be set before Atualizar runs.
        /// </summary>
        public AxSSDBGrid Grid;
        public ExBase Ex;
        /// <summary>
        /// Index into Layouts; readers here treat a value past the end as 0.
        /// </summary>
        public int CurrentLayout;
        /// <summary>
        /// The constructor seeds one entry, so index 0 is always valid.
        /// </summary>
        private List<GridLayout> Layouts = new List<GridLayout>();

        public ClassOrdemGrid(ExBase ex)
        {
            this.Ex = ex;
            Layouts.Add(new GridLayout());
        }
        #endregion cabeçalho e parâmetros

        #region Métodos
        /// <summary>
        /// Ativa uma ordem
        /// </summary>
        /// <param name="Grid"></param>
        /// <param name="coluna"></param>
        private void AtivarOrdem(AxSSDBGrid Grid, int coluna)
        {
            // Exactly one header ends up red and the rest return to the system text color; a
            // coluna outside 0..Cols-1 leaves no header red.
            for (int c = 0; c < Grid.Cols; c++)
            {
                if (c == coluna)
                {
                    Grid.Columns[c].HeadForeColor = Color.Red.ToArgb();
                }
                else
                {
                    Grid.Columns[c].HeadForeColor = SystemColors.ControlText.ToArgb();
                }
            }
        }

        /// <summary>
        /// Carregar dados no banco
        /// </summary>
        public void Carregar()
        {
            for (int c = 0; c < Layouts.Count; c++)
            {
                // Layouts without an order id are skipped and keep their in-memory values.
                if (Layouts[c].IDColumnOrder > 0)
                {
                    // With the write flag false, OrdenacoesV6 returns the stored value and is
                    // passed the layout default; the direction is kept as 1 or 0 and turned back
                    // into a bool by comparing with zero.
                    Layouts[c].ColLastOrder = Ex.OrdenacoesV6(Layouts[c].IDColumnOrder, Ex.Config.IdUsuario, false, Layouts[c].ColDefaultOrder);
                    Layouts[c].LastOrder = (Ex.OrdenacoesV6(Layouts[c].IDColumnSort, Ex.Config.IdUsuario, false, (Layouts[c].DefaultSort ? 1 : 0)) != 0);
                }
            }
        }

        /// <summary>
        /// Atualizar a aparência do componente
        /// </summary>
        public void Atualizar()
        {
            int l = CurrentLayout;
            if (CurrentLayout > Layouts.Count - 1) { l = 0; }
            AtivarOrdem(Grid, Layouts[l].ColLastOrder);
        }

        /// <summary>
        /// Ordenar a grid e atualizar o componente
        /// </summary>
        /// <param name="colIndex"></param>
        public void Ordenar(int colIndex)
        {
            int l = CurrentLayout;
            if (CurrentLayout > Layouts.Count - 1) { l = 0; }

            // Clicking the column already in use flips the direction; clicking another column sets
            // the direction flag to true.
            if (Layouts[l].ColLastOrder == colIndex)
            {
                Layouts[l].LastOrder = !Layouts[l].LastOrder;
            }
            else
            {
                Layouts[l].LastOrder = true;
            }
            Layouts[l].ColLastOrder = colIndex;
            // Both values are saved with the write flag true. Nothing here repaints, so callers
            // run Atualizar afterwards to move the red header.
            Ex.OrdenacoesV6(Layouts[l].IDColumnOrder, Ex.Config.IdUsuario, true, Layouts[l].ColLastOrder);
            Ex.OrdenacoesV6(Layouts[l].IDColumnSort, Ex.Config.IdUsuario, true, (Layouts[l].LastOrder ? 1 : 0));
        }

        /// <summary>
        /// Adicionar ou configurar um layout
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="idColumnOrder"></param>
        /// <param name="idColumnSort"></param>
        /// <param name="colDefaultOrder"></param>
        /// <param name="defaultSort"></param>
        /// <param name="adicionar"></param>
        public void SetLayout(int layout, int idColumnOrder, int idColumnSort, int colDefaultOrder = 0, bool defaultSort = true, bool adicionar = false)
        {
            bool c = true;
            // Example: with one layout and layout = 3, adicionar appends three empty layouts
            // (Count becomes 4) and then configures index 3; without adicionar the call changes
            // nothing.
            if (layout > Layouts.Count - 1)
            {
                if (adicionar)
                {
                    while (layout > Layouts.Count - 1) { Layouts.Add(new GridLayout()); }
                }
                else
                {
                    c = false;
                }
            }
            if (c)
            {
                Layouts[layout].ColDefaultOrder = colDefaultOrder;
                Layouts[layout].DefaultSort = defaultSort;
                Layouts[layout].IDColumnOrder = idColumnOrder;
                Layouts[layout].IDColumnSort = idColumnSort;
            }
        }

        /// <summary>
        /// Retorna a coluna da ordenação atiava
        /// </summary>
        /// <returns></returns>
        public int GetColLastOrder()
        {
            // Uses the same fallback to layout 0 as Atualizar and Ordenar.
            return Layouts[CurrentLayout > Layouts.Count - 1 ? 0 : CurrentLayout].ColLastOrder;
        }
        

        /// <summary>
        /// Retorna o sentido da ordenação
        /// </summary>
        /// <returns></returns>
        public bool GetLastOrder()
        {
            return Layouts[CurrentLayout > Layouts.Count - 1 ? 0 : CurrentLayout].LastOrder;
        }

        #endregion metodos
    }
}
