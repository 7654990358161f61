/*
 * An immutable-by-value record holding one optional key and value with creation and update times;
 * Json.NET writes its properties in camelCase (key, value, createdAt, updatedAt).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.ComponentModel.DataAnnotations;

namespace QuaraTix.Models.KeysValues;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record KeyValuePair
{
    public string? Key
    {
        get;
        set;
    }

    public string? Value
    {
        get;
        set;
    }

    /// <summary>
    /// Seven fractional-second digits keep the full tick precision of DateTime.
    /// </summary>
    [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
    public DateTime CreatedAt
    {
        get;
        set;
    }

    [DisplayFormat(DataFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff")]
    public DateTime UpdatedAt
    {
        get;
        set;
    }
}
