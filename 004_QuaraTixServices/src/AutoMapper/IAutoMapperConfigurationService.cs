/*
 * Builds an AutoMapper IMapper; the global:: prefix keeps this namespace from shadowing the
 * library's.
 */
namespace QuaraTix.Services.AutoMapper
{
    public interface IAutoMapperConfigurationService
    {
        global::AutoMapper.IMapper Initialize();
    }
}
