/*
 * Keeps licence-plate conversion records through CarConvertRepository and maps them to
 * CarConvertModel with the shared AutoMapper instance. Listing, paging, export and the write
 * methods all follow one pattern. Writes go to the repository and are then committed through
 * UnitOfWork; exceptions are logged and reported through the return value. GetConvertCarNo looks
 * up an incoming plate, trying an exact match first and then ignoring case, and returns the stored
 * replacement or the input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.DAL.Request;
using CarParking.DAL.Repository;
using AutoMapper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.Comm.Helper;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace CarParking.Service.Manager
{
    /// <summary>
    /// 車牌轉換_管理
    /// </summary>
    public class CarConvertManager
    {
        /// <summary>
        /// 資料存取物件
        /// </summary>
        CarConvertRepository modelRepository = new CarConvertRepository();

        #region 宣告Logger實體
        /// <summary>
        /// AutoMapper Object
        /// </summary>
        IMapper _mapper = AutoMap.Mapper;

        /// <summary>
        /// Log
        /// </summary>
        ILogServices _log = new LogServices();

        /// <summary>
        /// 類別名稱
        /// </summary>
        private string _className = "CarConvertManager";
        #endregion

        /// <summary>
        /// 車牌轉換_取得
        /// </summary>
        /// <returns></returns>
        public List<CarConvertModel> GetAll()
        {
            // No ordering is applied, so records come back in repository order.
            var list = modelRepository.LoadEntities();

            return _mapper.Map<List<CarConvertModel>>(list);
        }

        /// <summary>
        /// 車牌轉換_取得
        /// </summary>
        /// <returns></returns>
        public CarConvert GetById(int id)
        {
            return modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// 車牌轉換_取得
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PagedResult<CarConvertModel> GetAllPaged(CarConvertRequest request)
        {
            // Returned only after an exception, giving the caller an empty result.
            PagedResult<CarConvertModel> pagedResult = new PagedResult<CarConvertModel>();
            try
            {

                #region 條件
                Expression<Func<CarConvert, bool>> predicate = PredicateBuilder.True<CarConvert>();

                //條件查詢
                if (!string.IsNullOrWhiteSpace(request.CarNo))
                {
                    // Applied only when CarNo contains non-whitespace text; it is a substring test
                    // on the stored plate.
                    predicate = predicate.And(u => u.CarNo.Contains(request.CarNo));
                }

                #endregion

                #region Export Data

                // Export returns every matching record without sorting or paging, with the total
                // set to the list length.
                if (request.IsExport)
                {
                    var list = modelRepository.LoadEntities(predicate).ToList();
                    return new PagedResult<CarConvertModel>(_mapper.Map<List<CarConvertModel>>(list), list.Count);
                }

                #endregion

                #region 排序
                //排序
                Expression<Func<CarConvert, object>> sortExpression = null;

                // An unknown or null SortName sorts by Id.
                switch (request.SortName)
                {
                    case "CarNo":
                        sortExpression = u => u.CarNo;
                        break;
                    case "ConvertCarNo":
                        sortExpression = u => u.ConvertCarNo;
                        break;
                    default:
                        sortExpression = u => u.Id;
                        break;
                }
                #endregion

                #region 分頁&取得資料
                int count = 0;
                // The last argument is the negation of IsDesc; count receives the total number of
                // matching rows.
                var pagedList = modelRepository.LoadEntities(request.Page, request.PageSize, out count, predicate, sortExpression, !request.IsDesc);

                return new PagedResult<CarConvertModel>(_mapper.Map<List<CarConvertModel>>(pagedList), count);

                #endregion
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(GetAllPaged), request);
            }
            return pagedResult;
        }

        /// <summary>
        /// 轉換成Model
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public CarConvertModel ToModel(CarConvert model)
        {
            return _mapper.Map<CarConvertModel>(model);
        }

        /// <summary>
        /// 車牌轉換_新增
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public CarConvert Add(CarConvert entity)
        {
            // If an exception is caught, null is returned so the caller can detect the failure.
            CarConvert result = new CarConvert();
            try
            {
                result = modelRepository.Add(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = null;
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(Add), entity);
            }
            return result;
        }

        /// <summary>
        /// 車牌轉換_編輯
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool Update(CarConvert entity)
        {
            bool result = true;
            try
            {
                // Any exception from the update or the commit is logged and reported as false.
                modelRepository.Update(entity);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(Update), entity);
            }
            return result;

        }

        /// <summary>
        /// 車牌轉換_刪除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(int id)
        {
            bool result = true;
            try
            {
                modelRepository.DeleteById(id);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(Delete), id);
            }
            return result;
        }

        /// <summary>
        /// 車牌轉換_批次刪除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteRange(List<int> ids)
        {
            int number = 0;
            try
            {
                // -1 signals a failure, distinct from a count of 0 deleted rows.
                number = await modelRepository.DeleteRangeByIds(ids);
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                number = -1;
                _log.LogError(ex.GetExceptionMessage(), _className, nameof(DeleteRange), ids);
            }
            return number;
        }

        /// <summary>
        /// 取得轉換後車牌號碼
        /// </summary>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public string GetConvertCarNo(string carNo)
        {
            // Null input becomes an empty string, and blank input is returned as is without a
            // lookup.
            string strCarNo = carNo ?? "";

            if (string.IsNullOrWhiteSpace(strCarNo))
            {
                return strCarNo;
            }

            // An exact, case-sensitive comparison is tried first.
            CarConvert entity = modelRepository.LoadEntities().FirstOrDefault(item => item.CarNo == strCarNo);

            // 如果找不到的話，需要進一步把所有資料都載下來由系統依不分大小寫判斷
            if (entity == null)
            {
                // The fallback compares upper-cased forms, so input abc-123 finds a record stored
                // as ABC-123, since both become ABC-123.
                string upper = strCarNo.ToUpperInvariant();
                entity = modelRepository.LoadEntities().FirstOrDefault(item => item.CarNo != null && item.CarNo.ToUpper() == upper);
            }

            // A match with a blank ConvertCarNo counts as no rule, and the input plate is returned
            // unchanged; otherwise the stored replacement is returned.
            if (entity != null && !string.IsNullOrWhiteSpace(entity.ConvertCarNo))
            {
                strCarNo = entity.ConvertCarNo;
            }

            return strCarNo;
        }
    }
}
