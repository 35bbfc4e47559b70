/*
 * Sets the contract for entity repositories: stage adds, updates and deletes on single items or
 * collections, and query with or without a filter. Load gives null when nothing matches. The paged
 * LoadEntities returns one page and reports the full match count through totalCount.
 */
using CarParking.DAL.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace CarParking.DAL.Base
{
    public interface IRepository<T> where T:class
    {
        IUnitOfWork UnitOfWork
        {
            get;
        }

        T Add(T item);

        ICollection<T> Add(ICollection<T> entities);

        bool Delete(T item);

        bool Delete(ICollection<T> entities);

        bool Update(T item);

        bool Update(ICollection<T> entities);

        IQueryable<T> LoadAll();

        T? Load(Expression<Func<T, bool>> whereLambda);

        List<T>? LoadEntities();

        List<T>? LoadEntities(Expression<Func<T, bool>> whereLambda);

        List<T>? LoadEntities<s>(int pageIndex, int pageSize, out int totalCount, Expression<Func<T, bool>> whereLambda, Expression<Func<T, s>> orderbyLambda, bool isAsc);
    }
}
