/*
 * Turns an entity Config's optional SelectedConfig record into the model's IsSelected flag, which
 * is true only when that record points at this config.
 */
using AutoMapper;

using QuaraTix.Database.Entities;

namespace QuaraTix.Services.AutoMapper.ValueResolvers;

public class SelectedConfigToBoolValueResolver : IValueResolver<Config, Models.Configs.Config, bool>
{
    public bool Resolve(Config source, Models.Configs.Config destination, bool destMember, ResolutionContext context)
    {
        // A missing source, destination or selection record means not selected.
        if (source is null || destination is null || source.IsSelected is null)
        {
            return false;
        }

        return source.IsSelected.ConfigId == destination.Id
            && source.IsSelected.VirtualAudioDevice == destination.VirtualAudioDevice;
    }
}
