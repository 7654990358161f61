/*
 * Declares the creation and last-update timestamps that stored entities carry.
 */
namespace GG.Database.Entities.BaseEntity;

public interface IBaseEntity
{
    DateTimeOffset CreatedAt { get; set; }
    DateTimeOffset UpdatedAt { get; set; }
}
