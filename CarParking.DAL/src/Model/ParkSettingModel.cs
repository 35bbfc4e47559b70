/*
 * Carries ParkSetting as is under a model name, with no added members.
 */
using AutoMapper;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    public class ParkSettingModel : ParkSetting
    {
    }
}
