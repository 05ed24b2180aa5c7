using System.Collections.Generic;
using System.Windows.Forms;
using AxSSDataWidgets_B;

namespace Garlavel
{
    /// <summary>
    /// Registry of ClassOrdemGrid instances, one per grid window. GetGrid matches them by hWnd.
    /// </summary>
    public class ClassOrdemGrids
    {
        #region Cabeçalho e parâmetros

        public ExBase Ex;

        private List<ClassOrdemGrid> fGrids;
        private int fUsuario;
        private bool fTrocouUsuario;

        public ClassOrdemGrids(ExBase ex)
        {
            this.Ex = ex;
        }

        #region Propriedades
        /// <summary>
        /// Created on first access, so Grids is never null.
        /// </summary>
        public List<ClassOrdemGrid> Grids
        {
            get
            {
                if (fGrids == null)
                {
                    fGrids = new List<ClassOrdemGrid>();
                }
                return fGrids;
            }
        }

        /// <summary>
        /// Set by Carregar. It is true when Ex.Config.IdUsuario differs from the user recorded at
        /// the last Configurar or Carregar.
        /// </summary>
        public bool TrocouUsuario
        {
            get
            {
                return fTrocouUsuario;
            }
        }

        #endregion propriedades
        #endregion cabeçalho e parâmetros

        #region métodos

        /// <summary>
        /// Setar qual será o layout atual
        /// </summary>
        /// <param name="layout">número do layout atual da ordenação</param>
        /// <param name="grid">instância da grid da ordenação. caso a grid seja nula a ordenação seja todas</param>
        public void SetLayout(int layout, AxSSDBGrid grid = null)
        {
            if (grid != null)
            {
                // The grid must already be registered through Configurar, because GetGrid returns
                // null for an unknown grid. The same applies to Atualizar, GetColLastOrder and
                // GetLastOrder when given a grid.
                GetGrid(grid).CurrentLayout = layout;
            }
            else
            {
                // A null grid applies the layout number to every registered grid.
                for (int c = 0; c < Grids.Count; c++)
                {
                    Grids[c].CurrentLayout = layout;
                }
            }
        }

        /// <summary>
        /// Atualizar o componente
        /// </summary>
        public void Atualizar(AxSSDBGrid grid = null)
        {
            if (grid != null)
            {
                GetGrid(grid).Atualizar();
            }
            else
            {
                for (int c = 0; c < Grids.Count; c++)
                {
                    Grids[c].Atualizar();
                }            
            }
        }

        /// <summary>
        /// Configura uma grid para o gerenciador
        /// </summary>
        /// <param name="grid">A grid</param>
        /// <param name="layout">Número do layout (1, 2, 3...)</param>
        /// <param name="idColumnOrder">Id para gravar no banco a última posição da ordenação</param>
        /// <param name="idColumnSort">Id para gravar no banco a coluna que foi usada na ordenação</param>
        /// <param name="colDefaultOrder"></param>
        /// <param name="defaultSort"></param>
        public void Configurar(AxSSDBGrid grid, int layout, int idColumnOrder, int idColumnSort, int colDefaultOrder, bool defaultSort = false)
        {
            // The first call for a grid registers it, and later calls reuse the same entry.
            // adicionar is passed as true, so any layout index gets created.
            ClassOrdemGrid g = GetGrid(grid);
            if (g == null)
            {
                g = new ClassOrdemGrid(Ex);
                g.Grid = grid;
                Grids.Add(g);
            }
            g.SetLayout(layout, idColumnOrder, idColumnSort, colDefaultOrder, defaultSort, true);

            // The user is recorded so Carregar can tell whether it changed since configuration.
            fUsuario = Ex.Config.IdUsuario;
        }

        /// <summary>
        /// Carregar do banco
        /// </summary>
        public void Carregar()
        {
            for (int c = 0; c < Grids.Count; c++)
            {
                Grids[c].Carregar();
            }

            // The flag is recomputed on every call, so it reports only a change since the previous
            // Configurar or Carregar.
            if (fUsuario != Ex.Config.IdUsuario)
            {
                fTrocouUsuario = true;
                fUsuario = Ex.Config.IdUsuario;
            }
            else
            {
                fTrocouUsuario = false;
            }
        }
        
        /// <summary>
        /// Ordenar uma grid a partir de um click no header das colunas
        /// </summary>
        /// <param name="grid">A grid que foi clicadada</param>
        /// <param name="colIndex">a coluna onde ocorreu o click</param>
        public void Ordenar(AxSSDBGrid grid, int colIndex)
        {
            ClassOrdemGrid g = GetGrid(grid);
            // Unlike the getters, an unregistered grid is silently ignored here.
            if (g != null)
            {
                g.Ordenar(colIndex);
            }
        }

        /// <summary>
        /// Obter a última coluna que foi clicada
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public int GetColLastOrder(AxSSDBGrid grid)
        {
            return GetGrid(grid).GetColLastOrder();
        }


        /// <summary>
        /// Obter o último sentido atualizado
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public bool GetLastOrder(AxSSDBGrid grid)
        {
            return GetGrid(grid).GetLastOrder();
        }

        public ClassOrdemGrid GetGrid(AxSSDBGrid grid)
        {
            ClassOrdemGrid rst = null;
            for (int c = 0; c < Grids.Count; c++)
            {
                // Matching is by window handle, not by object reference, and the first match wins.
                if (Grids[c].Grid.hWnd == grid.hWnd)
                {
                    rst = Grids[c];
                    break;
                }
            }
            return rst;
        }

        #endregion metodos
    }
}
