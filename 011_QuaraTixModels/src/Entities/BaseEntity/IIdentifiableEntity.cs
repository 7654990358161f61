/*
 * Gives an entity a settable Id of a caller-chosen type T.
 */
namespace QuaraTix.Models.Entities.BaseEntity

{

    public interface IIdentifiableEntity<T>

    {

        public T Id { get; set; }

    }

}
