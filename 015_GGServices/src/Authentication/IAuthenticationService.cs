/*
 * Declares the authentication service contract, which here exposes only the name of the
 * authentication environment as a read-only string.
 */
using System;
using System.Collections.Concurrent;
using GG.Models.CoreProps;
using GG.Services.ApplicationConfiguration;
using GG.Services.CoreProps;
using GG.Services.HttpClients;
using static System.String;
using GG.Logging;

namespace GG.Services.Authentication
{
    public interface IAuthenticationService
    {
        string AuthEnvironment { get; }
    }
}
