/*
 * Keeps parking warnings, created when a vehicle leaves owing money, and serves them for listing,
 * filtering, paged or full export, deletion by order, and conversion into arrears. The detailed
 * Add builds a warning from the exit way and the entry record, then saves it through the simple
 * Add. When a saved entry record exists, it also stores an abnormal record through the abnormal
 * manager. ToArrears copies each chosen warning into an arrears record before deleting the
 * warnings in one batch. Each repository and manager is created per instance, and every write here
 * commits the repository's unit of work right after the change.
 */
using AutoMapper;
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;
using CarParking.DAL;
using CarParking.DAL.Base;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using CarParking.DAL.Model;
using CarParking.DAL.Repository;
using CarParking.DAL.Request;
using System.Linq;
using System.Linq.Expressions;

namespace CarParking.Service.Manager
{

    public class ParkingWarnManager
    {
        /// <summary>
        /// Receives the arrears records built in ToArrears.
        /// </summary>
        private readonly ParkingArrearsRepository arrearManager = new ParkingArrearsRepository();

        private readonly ParkingWarnRepository modelRepository = new ParkingWarnRepository();
        private readonly IMapper _mapper = DAL.AutoMap.Mapper;
        private readonly ILogServices _log = new LogServices();
        /// <summary>
        /// Passed to every error log so the entries name this class.
        /// </summary>
        private readonly string _className = "ParkingWarnManager";
        /// <summary>
        /// Used here only to map an entry record to a model so its card name can be read.
        /// </summary>
        private readonly ParkingInRecordManager inManager = new ParkingInRecordManager();
        /// <summary>
        /// Receives one abnormal record for each warning that has a saved entry record.
        /// </summary>
        private readonly ParkingAbnormalManager abnormalManager = new ParkingAbnormalManager();

        public List<ParkingWarnModel> GetAll()
        {
            var list = modelRepository.LoadEntities();

            List<ParkingWarnModel> models = _mapper.Map<List<ParkingWarnModel>>(list);
            return models;
        }

        public ParkingWarnModel ToModel(ParkingWarn entity)
        {
            return _mapper.Map<ParkingWarnModel>(entity); 
        }

        public ParkingWarn GetById(int id)
        {
            // Takes the first warning with a matching Id and returns null when none matches.
            var model = modelRepository.LoadEntities().FirstOrDefault(item => item.Id == id);
            return model;
        }

        public ParkingWarn GetByOrderIdLast(string orderId)
        {
            // Within one order the newest CreateDate comes first, so this gives the latest
            // warning, or null if the order has none.
            var model = modelRepository.LoadEntities().Where(item => item.OrderId == orderId).OrderByDescending(o => o.CreateDate).FirstOrDefault();
            return model;
        }

        public List<ParkingWarn> GetByOrderId(string orderId)
        {
            var model = modelRepository.LoadEntities().Where(item => item.OrderId == orderId).OrderByDescending(o => o.CreateDate).ToList();
            return model;
        }


        /// <summary>
        /// 获取按时间段分页listdata
        /// 含导出判断
        /// </summary>
        /// <param name="request">查询参数</param>
        /// <returns></returns>
        public PagedResult<ParkingWarnModel> GetAllPaged(ParkingWarnRequest request)
        {
            // Returned empty when any step below throws, after the error is logged.
            var pageResult = new PagedResult<ParkingWarnModel>();
            try
            {
                // Starts from an always-true predicate so each optional filter is ANDed on; with
                // no filters set, every warning matches.
                var predicate = PredicateBuilder.True<ParkingWarn>();

                if (!string.IsNullOrEmpty(request.CarNo))
                {
                    // A substring match, so part of a plate finds every plate that contains it.
                    predicate = predicate.And(p => p.CarNo.Contains(request.CarNo));
                }
                //时间
                if (request.StartTime.Date > DateTime.MinValue.Date)
                {
                    // A StartTime left at DateTime.MinValue skips this bound; otherwise the time
                    // is converted to the same Unix timestamp form CreateDate is stored in, and
                    // the bound is inclusive.
                    predicate = predicate.And(p => p.CreateDate >= request.StartTime.ToUnixTimeStamp());
                }
                if (request.EndTime.Date < DateTime.MaxValue.Date)
                {
                    // An EndTime on DateTime.MaxValue's date leaves the upper bound open;
                    // otherwise the bound is inclusive.
                    predicate = predicate.And(p => p.CreateDate <= request.EndTime.ToUnixTimeStamp());
                }

                //导出
                if (request.IsExport)
                {
                    // Export ignores paging and sorting and returns every matching warning, with
                    // the total set to the list's count.
                    var data = modelRepository.LoadEntities(predicate).ToList();
                    var result = new PagedResult<ParkingWarnModel>(_mapper.Map<List<ParkingWarnModel>>(data), data.Count);
                    return result;
                }


                Expression<Func<ParkingWarn, object>>? sortExpression = null;
                // Maps the grid's column name, including the display-name variants, to the stored
                // field; an unknown, empty or null name falls back to CreateDate.
                switch (request.SortName)
                {
                    case "WayIdName":
                        sortExpression = u => u.WayId;
                        break;
                    case "CarNo":
                        sortExpression = u => u.CarNo;
                        break;
                    case "InTime":
                    case "InTimeName":
                        sortExpression = u => u.InTime;
                        break;
                    case "CreateDate":
                    case "CreateDateName":
                        sortExpression = u => u.CreateDate;
                        break;
                    case "Remark":
                        sortExpression = u => u.Remark;
                        break;
                    case "WaitPay":
                        sortExpression = u => u.WaitPay;
                        break;
                    default:
                        sortExpression = u => u.CreateDate;
                        break;
                }
                int total = 0;
                // Passes the inverse of IsDesc as the direction flag; the total comes back through
                // the out parameter and is returned with the page.
                var entityData = modelRepository.LoadEntities(request.Page, request.PageSize, out total, predicate, sortExpression, !request.IsDesc);

                return new PagedResult<ParkingWarnModel>(_mapper.Map<List<ParkingWarnModel>>(entityData), total);
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), _className, "GetAllPaged", request);
            }
            return pageResult;
        }

        public ParkingWarn Add(ParkingWarn entity)
        {
            // Stays a new, unsaved ParkingWarn if the add or the commit throws, so callers get an
            // object rather than null.
            ParkingWarn result = new ParkingWarn();
            try
            {
                result = modelRepository.Add(entity);

                // Commits at once, so each call is saved on its own.
                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.GetExceptionMessage(), _className, "Add", entity);
            }
            return result;
        }


        /// <summary>
        /// 异常添加
        /// </summary>
        /// <param name="way">出口军</param>
        /// <param name="carIn">入口记录</param>
        /// <param name="waitPay">预缴金额</param>
        /// <returns></returns>
        public ParkingWarn Add(ParkWay way, ParkingInRecord carIn, decimal waitPay)
        {
            ParkingWarn result = new ParkingWarn();

            ParkingWarn entity = new ParkingWarn();
            entity.CarNo = way.CarNo;
            entity.CarImage = way.InImage;
            // Stored as a Unix timestamp, which the time filters in GetAllPaged compare against.
            entity.CreateDate = System.DateTime.Now.ToUnixTimeStamp();
            entity.OrderId = way.OrderId;
            entity.Remark = way.Remark;
            entity.WayId = way.Id;
            entity.WaitPay = waitPay;
            // Entry time and image are copied only from a saved entry record (Id above zero);
            // otherwise they keep their defaults.
            if(carIn!=null && carIn.Id > 0)
            {
                //免费的不出入场记录，所以inId可能为空
                entity.InTime = carIn.InTime;
                entity.InImage = carIn.InImg;
            }

            // Saved through the single-entity Add, which commits and logs its own failures.
            result = Add(entity);

            //免费车比如月租车，不进入出入场记录，
            if (carIn == null || carIn.Id <= 0)
            {
                // Without a saved entry record, no abnormal record is written and only the warning
                // is kept.
                return result;
            }

            //库持久化
            carIn.CardNo = carIn.CardNo == -1 ? carIn.OriginCardNo : carIn.CardNo;//暂离归离

            // A CardNo of -1 has just been replaced by OriginCardNo, so the mapping here sees that
            // card.
            ParkingInRecordModel carInModel = inManager.ToModel(carIn);

            //抽出异常信息
            ParkingAbnormal abnormalEntity = new ParkingAbnormal();
            abnormalEntity.OrderId = carIn.OrderId;
            abnormalEntity.AbnormalType = AbnormalTypeEnum.LowBalance;
            // Falls back to an empty string when the mapped model or its card name is null.
            abnormalEntity.CardName = carInModel?.CardName ?? "";
            abnormalEntity.CarNo = carIn.CarNo;
            abnormalEntity.CarColor = carIn.CarColor;
            abnormalEntity.CarType = carIn.CarType;
            abnormalEntity.InType = carIn.InType;
            abnormalEntity.InTime = carIn.InTime;
            abnormalEntity.InImg = carIn.InImg;
            abnormalEntity.InCpChanged = carIn.IncpChanged;
            abnormalEntity.InWayId = carIn.InWayId;
            // The remark is built from the localization key ShiBieWeiChu, with the plate number as
            // its part.
            abnormalEntity.Remark = LocalizationHelper.LogCombine(
                LocalizationHelper.LogPart("ShiBieWeiChu", carIn.CarNo));
            abnormalEntity.UpdateDate = DateTime.Now.ToUnixTimeStamp();
            //同意不管有没有岗亭，同一加上一次异常,防止不开日结导致异常丢失问题
            abnormalManager.Add(abnormalEntity);

            // Returns the saved warning whether or not the abnormal step ran.
            return result;
        }

        public bool Update(ParkingWarn entity)
        {
            var result = true;
            try
            {
                // A failure is logged and reported as false instead of thrown.
                modelRepository.Update(entity);

                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Update", entity);
            }
            return result;
        }

        public bool Delete(int id)
        {
            var result = true;
            try
            {
                // Returns false when the delete or the commit throws.
                modelRepository.DeleteById(id);

                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = false;
                _log.LogError(ex.GetExceptionMessage(), _className, "Delete", id);
            }
            return result;
        }


        /// <summary>
        /// 清除特定ID的预警合集
        /// </summary>
        /// <param name="orderId"></param>
        public void Clear(string orderId)
        {
            //实时收费清除日志
            var entities = modelRepository.LoadEntities();
            // Collects the ids of every warning for the order and hands them to DeleteRange in one
            // batch; nothing is deleted when the order has none.
            entities = entities.Where(item => item.OrderId == orderId).ToList();
            var ids = new List<int>();
            if (entities != null && entities.Count > 0)
            {
                foreach (var entity in entities)
                {
                    ids.Add(entity.Id);
                }
                DeleteRange(ids).GetAwaiter().GetResult();
            }
        }

        public async Task<int> DeleteRange(List<int> ids)
        {
            // Returns the value DeleteRangeByIds yields on success and -1 when the delete or the
            // commit throws.
            var result = 1;
            try
            {
                result = await modelRepository.DeleteRangeByIds(ids);

                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(ex.GetExceptionMessage(), _className, "DeleteRange", ids);
            }
            return result;
        }



        /// <summary>
        /// 车牌查询
        /// </summary>
        /// <returns></returns>
        public List<ParkingWarn> GetByCarNo(string carNo)
        {
            // An exact plate match, unlike the substring match in GetAllPaged.
            var list = modelRepository.LoadEntities().Where(e => e.CarNo == carNo).ToList();
            return list;
        }



        /// <summary>
        /// 欠费处理,清空该记录，并生成欠费记录
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> ToArrears(List<int> ids)
        {
            var result = 1;
            try
            {
                // Ids are loaded one at a time; an id with no matching warning gets no arrears
                // record but is still passed to the batch delete below.
                foreach (var id in ids)
                {
                    var entity = GetById(id);
                    if(entity != null)
                    {
                        // The warning's creation time becomes the exit time, CarImage becomes
                        // OutImg, the way becomes OutWayId, and WaitPay fills both Fee and
                        // AmountMoney.
                        ParkingArrears arrears = new ParkingArrears
                        {
                            CarNo = entity.CarNo,
                            OutTime = entity.CreateDate,
                            InTime = entity.InTime,
                            InImg = entity.InImage,
                            OutImg = entity.CarImage,
                            OrderId = entity.OrderId,
                            OutRemark = entity.Remark,
                            Fee = entity.WaitPay,
                            AmountMoney = entity.WaitPay,
                            OutWayId = entity.WayId,
                        };
                        arrearManager.Add(arrears);
                    }
                    
                }

                // Warnings are deleted only after every arrears record has been added; an
                // exception anywhere skips the delete, is logged, and result is set to -1.
                result = await modelRepository.DeleteRangeByIds(ids);

                modelRepository.UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                result = -1;
                _log.LogError(ex.GetExceptionMessage(), _className, "ToArrears", ids);
            }
            return result;
        }


    }
}
