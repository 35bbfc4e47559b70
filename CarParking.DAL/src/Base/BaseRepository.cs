/*
 * Gives any entity type a repository over one ParkContext taken from DbContextFactory.GetContext.
 * The write methods only set entity states in the change tracker, and none of them calls
 * SaveChanges. The caller therefore finishes a batch through UnitOfWork, which is this same
 * context. Reads build queries on Db.Set<T>() and run them when the results are listed or counted.
 * Calls run as Add, Update or Delete first and UnitOfWork.Commit() after.
 */
using CarParking.DAL.Entity;
using CarParking.Comm.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CarParking.DAL.Base
{
    public class BaseRepository<T> : IRepository<T> where T : class, new()
    {
        /// <summary>
        /// Taken once per repository instance when it is built; whether two repositories share a
        /// context depends on GetContext.
        /// </summary>
        private ParkContext Db = DbContextFactory.GetContext();
        /// <summary>
        /// A null entity is returned unchanged and nothing is tracked. Otherwise the entity becomes
        /// Added, and its identity key is filled in when the context saves.
        /// </summary>
        public T Add(T entity)
        {
            if (entity != null)
            {
                Db.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Added;
            }
            return entity;
        }

        /// <summary>
        /// Loops over a ToList copy, so the caller's collection is only read; a null input is
        /// returned as null.
        /// </summary>
        public ICollection<T> Add(ICollection<T> entities)
        {
            if (entities != null)
            {
                foreach (T entity in entities.ToList())
                {
                    Db.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Added;
                }
            }
            return entities;

        }

        /// <summary>
        /// Returns true in every case, including null input, so the result says nothing about
        /// whether a matching row exists.
        /// </summary>
        public bool Delete(T entity)
        {
            if (entity != null)
            {
                Db.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
            }
            return true;
        }

        public bool Delete(ICollection<T> entities)
        {
            if (entities != null)
            {
                foreach (var entity in entities.ToList())
                {
                    Db.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
                }
            }

            return true;
        }

        /// <summary>
        /// Find checks tracked entities first and queries the database only on a miss. The result
        /// is 1 when the entity is found and marked Deleted, and 0 otherwise; for example, id 42
        /// with no row gives 0.
        /// </summary>
        public int DeleteById(int id)
        {
            int count = 0;
            T entity = Db.Set<T>().Find(KeyOf(id));
            if (entity != null)
            {
                Db.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
                count++;
            }
            return count;
        }

        /// <summary>
        /// 将传入的主键值转换为实体主键的类型（int、long 或 string）
        /// </summary>
        private object KeyOf(object id)
        {
            var keyType = Db.Model.FindEntityType(typeof(T))!.FindPrimaryKey()!.Properties[0].ClrType;
            return Convert.ChangeType(id, keyType);
        }

        /// <summary>
        /// Nothing is awaited, so all the work finishes before the task is returned. Each id is
        /// looked up on its own; for ids [3, 7, 9] with no row 7, the count is 2.
        /// </summary>
        public async Task<int> DeleteRangeByIds(List<int> ids)
        {
            int count = 0;
            foreach (int id in ids)
            {
                T entity = Db.Set<T>().Find(KeyOf(id));
                if (entity != null)
                {
                    Db.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Follows the same steps as the int overload for long ids; each id is converted to the key
        /// type of T before Find.
        /// </summary>
        public async Task<int> DeleteRangeByIds(List<long> ids)
        {
            int count = 0;
            foreach (long id in ids)
            {
                T entity = Db.Set<T>().Find(KeyOf(id));
                if (entity != null)
                {
                    Db.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Marking the entry Modified flags every property, so the save writes all mapped columns,
        /// not only the changed ones; the method returns true even for null.
        /// </summary>
        public bool Update(T entity)
        {
            if (entity != null)
            {
                Db.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            }
            return true;
        }

        public bool Update(ICollection<T> entities)
        {
            if (entities != null)
            {
                foreach (T entity in entities.ToList())
                {
                    Db.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the set itself, so callers can add filters, and no query runs until it is
        /// enumerated.
        /// </summary>
        public IQueryable<T> LoadAll()
        {
            return Db.Set<T>();
        }

        /// <summary>
        /// Returns the first match, or null when nothing matches; with no ordering, the database
        /// decides which matching row comes first.
        /// </summary>
        public T? Load(Expression<Func<T, bool>> whereLambda)
        {
            var t = Db.Set<T>().Where(whereLambda);
            if (t != null)
            {
                return t.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Reads the whole table into memory.
        /// </summary>
        public List<T>? LoadEntities()
        {
            var t = Db.Set<T>();
            if (t != null)
            {
                return t.ToList();
            }
            return null;
        }

        public List<T>? LoadEntities(Expression<Func<T, bool>> whereLambda)
        {
            var t = Db.Set<T>().Where(whereLambda);
            if (t != null)
            {
                return t.ToList();
            }
            return null;
        }

        /// <summary>
        /// totalCount covers all matches before paging and is counted as a separate query. A
        /// pageSize of -1 returns every match sorted. Otherwise pageIndex is 1-based; for example,
        /// page 3 with size 20 skips 40 rows and takes 20. isAsc chooses between OrderBy and
        /// OrderByDescending on orderbyLambda.
        /// </summary>
        public List<T>? LoadEntities<s>(int pageIndex, int pageSize, out int totalCount, System.Linq.Expressions.Expression<System.Func<T, bool>> whereLambda, System.Linq.Expressions.Expression<System.Func<T, s>> orderbyLambda, bool isAsc)
        {

            var temp = Db.Set<T>().Where(whereLambda);
            totalCount = temp.Count();
            if (isAsc)
            {
                if (pageSize == -1)
                {
                    temp = temp.OrderBy<T, s>(orderbyLambda);
                }
                else
                {
                    temp = temp.OrderBy<T, s>(orderbyLambda).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                }
            }
            else
            {
                if (pageSize == -1)
                {
                    temp = temp.OrderByDescending<T, s>(orderbyLambda);
                }
                else
                {
                    temp = temp.OrderByDescending<T, s>(orderbyLambda).Skip((pageIndex - 1) * pageSize).Take(pageSize);

                }
            }
            if (temp != null)
            {
                return temp.ToList();
            }
            return null;
        }

        /// <summary>
        /// Returns the context as IUnitOfWork, which ParkContext therefore implements; committing
        /// through it covers every change this repository has staged.
        /// </summary>
        public IUnitOfWork UnitOfWork
        {
            get { return Db; }
        }

        /// <summary>
        /// Gives callers the concrete context for work this class does not wrap.
        /// </summary>
        public ParkContext DbContext
        {
            get { return Db; }
        }
    }
}
