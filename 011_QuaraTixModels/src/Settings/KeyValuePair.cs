/*
 * Represents a stored setting as a string key and value with creation and update timestamps,
 * serialized by Json.NET under camel-case keys. Equality and hashing look only at the key and
 * value, so the same setting saved at different times still compares equal.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QuaraTix.Models.Settings
{
    public class KeyValuePair
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return IsEqual((KeyValuePair)obj);
        }

        /// <summary>
        /// Timestamps are left out on purpose of the comparison, so an entry differing only in
        /// CreatedAt or UpdatedAt counts as unchanged.
        /// </summary>
        private bool IsEqual(KeyValuePair setting)
        {
            return Key == setting.Key
                && Value == setting.Value;
        }

        public override int GetHashCode()
        {
            var hashCode = -1919740947;
            // EqualityComparer handles a null Key or Value without throwing, giving that field a
            // fixed hash.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Key);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Value);
            return hashCode;
        }
    }
}
