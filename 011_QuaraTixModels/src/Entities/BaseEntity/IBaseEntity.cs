/*
 * Implementers carry creation and last-update timestamps, both of them settable.
 */
using Newtonsoft.Json;

using System;



namespace QuaraTix.Models.Entities.BaseEntity

{

    public interface IBaseEntity

    {

        public DateTime CreatedAt { get; set; }



        public DateTime UpdatedAt { get; set; }

    }

}
