namespace IxvaZo.BL.Contracts
{
    /// <summary>
    /// An entity the data layer stores and looks up by its string Id.
    /// </summary>
    public interface IBusinessEntity
    {
        string Id { get; set; }
    }
}
