namespace Garlavel
{
    /// <summary>
    /// Estado da ordenação de um layout da grid (ClassOrdemGrid)
    /// </summary>
    public class GridLayout
    {
        public int IDColumnOrder;
        public int IDColumnSort;
        public int ColDefaultOrder;
        public bool DefaultSort;
        public int ColLastOrder;
        public bool LastOrder;
    }
}
