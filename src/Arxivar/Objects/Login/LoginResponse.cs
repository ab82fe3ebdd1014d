/*
 * Holds a login reply in two groups of fields: error, errorDescription and errorUri for a failure;
 * and the access and refresh tokens, token type, expiresIn, issued and expires timestamps, client
 * id and a must-change-password flag.
 */
using System;
namespace CyroNor.Arxivar.Objects.Login
{
    public class LoginResponse
    {
        public string error { get; set; }

        public string errorDescription { get; set; }

        public string errorUri { get; set; }

        public string accessToken { get; set; }

        public string tokenType { get; set; }

        public string refreshToken { get; set; }

        public int expiresIn { get; set; }

        public DateTime issued { get; set; }

        public DateTime expires { get; set; }

        public string arxclientId { get; set; }

        public bool arxuserMustChangePassword { get; set; }

        public LoginResponse() { }
    }
}
