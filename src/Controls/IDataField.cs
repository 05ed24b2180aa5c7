namespace Garlavel.Controls
{
    /// <summary>
    /// Controle ligado a um campo da base de dados
    /// </summary>
    public interface IDataField
    {
        string DataField { get; set; }
    }
}
