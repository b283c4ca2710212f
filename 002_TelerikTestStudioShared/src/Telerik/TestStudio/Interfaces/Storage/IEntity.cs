namespace Telerik.TestStudio.Interfaces.Storage
{
    /// <summary>
    /// Marks a stored entity.
    /// </summary>
    public interface IEntity
    {
    }
}
