/*
 * Builds the AutoMapper IMapper that converts Config, Application and KeyValuePair models to and
 * from their database entities, and Config to and from SharedConfig. Every map is registered in
 * one MapperConfiguration lambda and validated before the mapper is created, so a misconfigured
 * map fails inside Initialize rather than at first use. Config data is JSON text in the entity and
 * JObject in the model. Selection is a bool in the model and a SelectedConfig record in the
 * entity. SharedConfig nests name and data under Metadata and Data, which the ForPath calls
 * flatten and rebuild.
 */
using AutoMapper;

using QuaraTix.Models.Configs;
using QuaraTix.Models.KeysValues;
using QuaraTix.Models.SharedConfigs;
using QuaraTix.Services.AutoMapper.ValueConverters;
using QuaraTix.Services.AutoMapper.ValueResolvers;

namespace QuaraTix.Services.AutoMapper;

public class AutoMapperConfigurationService : IAutoMapperConfigurationService
{
    public IMapper Initialize()
    {
        var configuration = new MapperConfiguration(
            cfg =>
            {
                // Configs is skipped, so mapping a model Application never builds or overwrites
                // the entity's Configs collection.
                cfg.CreateMap<Application, Database.Entities.Application>()
                   .ForMember(
                        x => x.Configs,
                        opt => opt.Ignore()
                    );
                cfg.CreateMap<Database.Entities.Application, Application>();

                // A selected config becomes a SelectedConfig record that carries its own Id and
                // VirtualAudioDevice, and an unselected one sets the entity's IsSelected to null.
                // For example, Id 5 with device X and IsSelected true gives ConfigId 5 and device
                // X.
                cfg.CreateMap<Config, Database.Entities.Config>()
                   .ForMember(
                        x => x.IsSelected,
                        opt => opt.MapFrom(src => src.IsSelected
                                                ? new Database.Entities.SelectedConfig
                                                  {
                                                      ConfigId = src.Id,
                                                      VirtualAudioDevice = src.VirtualAudioDevice
                                                  }
                                                : null)
                    );
                // Data and DefaultData are parsed from JSON text into JObject. IsSelected is not
                // copied but recomputed by SelectedConfigToBoolValueResolver from the entity's
                // SelectedConfig record.
                cfg.CreateMap<Database.Entities.Config, Config>()
                   .ForMember(
                        x => x.Data,
                        opt => opt.ConvertUsing(new StringToJObjectValueConverter(), src => src.Data)
                    )
                   .ForMember(
                        x => x.DefaultData,
                        opt => opt.ConvertUsing(new StringToJObjectValueConverter(), src => src.DefaultData)
                    )
                   .ForMember(
                        x => x.IsSelected,
                        opt => opt.MapFrom<SelectedConfigToBoolValueResolver>()
                    )
                   .ForMember(
                        x => x.DefaultDataLastUpdate,
                        opt => opt.MapFrom(src => src.DefaultDataLastUpdate)
                    )
                   .ForMember(
                        x => x.IsPreset,
                        opt => opt.MapFrom(src => src.IsPreset)
                    );

                cfg.CreateMap<KeyValuePair, Database.Entities.KeyValuePair>();
                cfg.CreateMap<Database.Entities.KeyValuePair, KeyValuePair>();

                // MemberList.None turns off the unmapped-member check for this map, so
                // SharedConfig members not set through these paths are not reported by the
                // validation below.
                cfg.CreateMap<Config, SharedConfig>(MemberList.None)
                   .ForPath(
                        x => x.Metadata.Name,
                        opt => opt.MapFrom(src => src.Name)
                    )
                   .ForPath(
                        x => x.Data.Data,
                        opt => opt.MapFrom(src => src.Data)
                    )
                   .ForPath(
                        x => x.Data.SchemaVersion,
                        opt => opt.MapFrom(src => src.SchemaVersion)
                    )
                   .ForPath(
                        x => x.Data.VirtualAudioDevice,
                        opt => opt.MapFrom(src => src.VirtualAudioDevice)
                    );
                // Every Config member that SharedConfig does not carry is ignored, so the mapper
                // leaves Id, timestamps, selection, preset flag and default data unset on a Config
                // built from a shared one.
                cfg.CreateMap<SharedConfig, Config>()
                   .ForMember(
                        x => x.Applications,
                        opt => opt.Ignore()
                    )
                   .ForMember(
                        x => x.CreatedAt,
                        opt => opt.Ignore()
                    )
                   .ForMember(
                        x => x.UpdatedAt,
                        opt => opt.Ignore()
                    )
                   .ForMember(
                        x => x.IsSelected,
                        opt => opt.Ignore()
                    )
                   .ForMember(
                        x => x.Id,
                        opt => opt.Ignore()
                    )
                   .ForMember(
                        x => x.IsPreset,
                        opt => opt.Ignore()
                    )
                   .ForMember(
                        x => x.DefaultData,
                        opt => opt.Ignore()
                    )
                   .ForMember(
                        x => x.DefaultDataLastUpdate,
                        opt => opt.Ignore()
                    )
                   .ForPath(
                        x => x.Name,
                        opt => opt.MapFrom(src => src.Metadata.Name)
                    )
                   .ForPath(
                        x => x.Data,
                        opt => opt.MapFrom(src => src.Data.Data)
                    )
                   .ForPath(
                        x => x.SchemaVersion,
                        opt => opt.MapFrom(src => src.Data.SchemaVersion)
                    )
                   .ForPath(
                        x => x.VirtualAudioDevice,
                        opt => opt.MapFrom(src => src.Data.VirtualAudioDevice)
                    );
            }
        );

        // Throws if any map leaves a destination member neither mapped nor ignored, which is why
        // the Ignore calls above are required.
        configuration.AssertConfigurationIsValid();

        return configuration.CreateMapper();
    }
}
