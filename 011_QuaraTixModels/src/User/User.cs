/*
 * Defines the JSON shapes for a user account, a wrapper that holds it under "user", and a logout
 * payload that carries only a user UUID.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;

namespace QuaraTix.Models.User;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record User
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Username { get; set; }
    public string Discriminator { get; set; }
    public Uri AvatarSmallUrl { get; set; }
    public string Email { get; set; }

    /// <summary>
    /// Newtonsoft throws during deserialization when loggedIn is absent, while the other User
    /// properties keep their defaults if they are missing.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public bool LoggedIn { get; set; }
    public bool LoginSkipped { get; set; }

    public Guid? Uuid { get; set; }
    public List<string> ApplicationAccess { get; set; }
    public DateTime? CreatedAt { get; set; }

    /// <summary>
    /// Built on each read: Username "sam" and Discriminator "0042" give "sam#0042", and a null part
    /// adds nothing.
    /// </summary>
    [UsedImplicitly]
    public string FullUserName => Username + '#' + Discriminator;
}

public record UserDataRoot
{
    [JsonProperty(PropertyName = "user", Required = Required.Always)]
    public User User { get; set; }
}

public record UserLoggedOutData
{
    [JsonProperty(PropertyName = "user_uuid", Required = Required.Always)]
    public Guid Uuid { get; set; }
}
