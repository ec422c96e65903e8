/*
 * Plain data shapes for account calls: a login body of credentials plus device details, an account
 * result with a success flag, error text, access token, client id and user, and an error body
 * whose lower-case members and nested key/message list match the server's JSON names as written.
 */
using System;
using Zalraria.Services.Location;
using System.Collections.Generic;
using Zalraria.Models;

namespace Zalraria.Services.Models
{
    public class LoginRequest
    {
        public string Email { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// DeviceInfo is a public field, not a property, so tools that reflect over properties
        /// alone will not see it.
        /// </summary>
        public UserDeviceInfo DeviceInfo;
    }

    public class UserDeviceInfo
    {
        public string Model { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string AppVersionCode { get; set; }
        public string AppVersionName { get; set; }
    }

    public class AccountResponse
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string AccessToken { get; set; }
        public string ClientId { get; set; }
        public User UserProfile { get; set; }
    }

    /// <summary>
    /// Several members (message, error, msg, errors) can hold error text, and nothing here chooses
    /// between them, so a reader has to check each one.
    /// </summary>
    public class ErrorResponse
    {
        public List<ErrorSet> errors { get; set; }
        public string code { get; set; }
        public string url { get; set; }
        public string name { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public string msg { get; set; }

        public class ErrorSet
        {
            public string key { get; set; }
            public string message { get; set; }
        }
    }
}
