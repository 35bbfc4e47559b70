/*
 * Holds one shared AutoMapper mapper built from the entity-to-model profile; Mapper stays null
 * until RegisterMappings runs.
 */
using AutoMapper;

namespace CarParking.DAL
{
    public class AutoMap
    {
        public static IMapper Mapper { get; set; }

        public static void RegisterMappings()
        {
            Mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<AutoMapperProfiles>();
            }).CreateMapper();
        }
    }
}
