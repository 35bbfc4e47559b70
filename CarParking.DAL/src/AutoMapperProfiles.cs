/*
 * Declares the one-way maps from each stored entity to its view model, and
 * AutoMap.RegisterMappings loads this profile into the shared mapper. Every map here but SumModel's
 * labels works by convention: AutoMapper pairs members by matching names and flattening, and a
 * model member with no matching source is left at its default.
 */
using AutoMapper;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;

namespace CarParking.DAL
{
    public class AutoMapperProfiles : Profile
    {
        public AutoMapperProfiles()
        {
            // Only the entity-to-model direction exists here; mapping a model back to an entity
            // would need ReverseMap or its own CreateMap.
            CreateMap<BlackCar, BlackCarModel>();
            // Written with full namespaces, but it maps the same way as the other lines.
            CreateMap<CarParking.DAL.Entity.ParkWay, CarParking.DAL.Model.ParkWayModel>();
            CreateMap<ParkWayStopTime, ParkWayStopTimeModel>();
            CreateMap<Calendar, CalendarModel>();
            CreateMap<CarConvert, CarConvertModel>();
            CreateMap<CarFree, CarFreeModel>();
            CreateMap<CarTypePara, CarTypeParaModel>();
            CreateMap<CarVisitor, CarVisitorModel>();
            CreateMap<FeeRule, FeeRuleModel>();
            CreateMap<FeeRuleSection, FeeRuleSectionModel>();
            CreateMap<HandOver, HandOverModel>();
            CreateMap<OpenGateReason, OpenGateReasonModel>();
            CreateMap<OpenGateRecord, OpenGateRecordModel>();
            CreateMap<Order, OrderModel>();
            CreateMap<OrderRefund, OrderRefundModel>();
            CreateMap<ParkArea, ParkAreaModel>();
            CreateMap<ParkDevice, ParkDeviceModel>();
            CreateMap<ParkRemainLed, ParkRemainLedModel>();
            CreateMap<ParkingAbnormal, ParkingAbnormalModel>();
            CreateMap<ParkingArrears, ParkingArrearsModel>();
            CreateMap<ParkingInRecord, ParkingInRecordModel>();
            CreateMap<ParkingAreaRecord, ParkingAreaRecordModel>();
            CreateMap<ParkingWarn, ParkingWarnModel>();
            CreateMap<ParkingOutRecord, ParkingOutRecordModel>();
            CreateMap<ParkSettingCard, ParkSettingCardModel>();
            CreateMap<ParkSetting, ParkSettingModel>();
            CreateMap<ParkWayCard, ParkWayCardModel>();
            CreateMap<ParkWayGroup, ParkWayGroupModel>();
            CreateMap<ParkWayVoice, ParkWayVoiceModel>();
            CreateMap<Role, RoleModel>();
            // SumModel builds its day and month labels itself; flattening Dt.Day and Dt.Month
            // into them would replace the labels with bare numbers.
            CreateMap<Sum, SumModel>().ForMember(m => m.DtDay, o => o.Ignore()).ForMember(m => m.DtMonth, o => o.Ignore());
            CreateMap<User, UserModel>();
            CreateMap<UserWay, UserWayModel>();
            CreateMap<CardAction, CardActionModel>();
            CreateMap<CardType, CardTypeModel>();
            CreateMap<Car, CarModel>();
            CreateMap<CardTypeArea, CardTypeAreaModel>();
            CreateMap<ParkingFees, ParkingFeesModel>();
            CreateMap<Page, PageModel>();
            CreateMap<RolePage, RolePageModel>();
            CreateMap<WhiteCar, WhiteCarModel>();
            CreateMap<SystemLog, SystemLogModel>();
            CreateMap<Discount, DiscountModel>();
            CreateMap<DiscountRecord, DiscountRecordModel>();
            // Mapping a pair not listed here fails at run time, so each new entity and model pair
            // needs its own line.
            CreateMap<DiscountTicket, DiscountTicketModel>();
            CreateMap<ParkingDiscount, ParkingDiscountModel>();
        }
    }
}
