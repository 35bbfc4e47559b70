/*
 * Declares Commit, the one member callers reach through a repository's UnitOfWork property.
 */
namespace CarParking.DAL.Base
{
    public interface IUnitOfWork
    {
        void Commit();
    }
}
