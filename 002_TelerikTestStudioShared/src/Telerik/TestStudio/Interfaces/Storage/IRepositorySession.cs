/*
 * A repository's address paired with the current session's id.
 */
namespace Telerik.TestStudio.Interfaces.Storage
{
    public interface IRepositorySession
    {
        string RepositoryUri { get; }

        string SessionId { get; }
    }
}
