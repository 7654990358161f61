/*
 * Exposes an identifier whose type each implementing entity picks through T.
 */
namespace GG.Database.Entities.BaseEntity;

public interface IIdentifiableEntity<T>
{
    T Id { get; set; }
}
