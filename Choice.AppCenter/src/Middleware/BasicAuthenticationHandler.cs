/*
 * Authentication handler for the HTTP Basic scheme in ASP.NET Core. Endpoints that allow anonymous
 * access get no result, and requests without an Authorization header fail. Otherwise the header is
 * decoded into a user name and password, which IUserServices.Authenticate checks. A matched user
 * becomes a ClaimsPrincipal carrying the user id and name under this handler's scheme, and any
 * exception during parsing or lookup becomes a failed result with its message.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Choice.AppCenter.Services;
using Choice.AppCenter.Models;

namespace Choice.AppCenter.Middleware
{
    public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private readonly IUserServices _userService;

        public BasicAuthenticationHandler(
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock,
            IUserServices userService)
            : base(options, logger, encoder, clock)
        {
            _userService = userService;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // Yields once so that the rest runs as a continuation, since nothing else here is
            // awaited.
            await Task.Yield();
            var endpoint = Context.GetEndpoint();
            if (endpoint?.Metadata?.GetMetadata<IAllowAnonymous>() != null)
            {
                // NoResult means no authentication is attempted, so the anonymous endpoint is not
                // challenged.
                return AuthenticateResult.NoResult();
            }
            if (!Request.Headers.ContainsKey("Authorization"))
            {
                return AuthenticateResult.Fail("Missing Authorization Header");
            }

            User user = null;
            try
            {
                user = _userService.Authenticate(ParseAuthorizationHeader());
            }
            catch (Exception ex)
            {
                // Catching here turns malformed headers and service errors into an authentication
                // failure instead of an unhandled exception. Malformed headers include bad header
                // syntax, invalid base64 and a missing colon.
                return AuthenticateResult.Fail(ex.Message);
            }

            if (user == null)
            {
                // A null from the service is the only path that reports a credential mismatch.
                return AuthenticateResult.Fail("Username or Password did not match");
            }

            var claims = new[] {
                        new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                        new Claim(ClaimTypes.Name, user.UserNameAndPassword.UserName)
                    };
            var identity = new ClaimsIdentity(claims, Scheme.Name);
            var principal = new ClaimsPrincipal(identity);
            var ticket = new AuthenticationTicket(principal, Scheme.Name);

            return AuthenticateResult.Success(ticket);
        }

        private UserNameAndPassword ParseAuthorizationHeader()
        {
            // The scheme name is not checked, so the parameter of any scheme is decoded. It is
            // expected to be base64 of user:password in UTF-8.
            var authHeader = AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]);
            if (authHeader.Parameter == null) throw new ArgumentException("Invalid Authorization Header: authHeader is empty");

            var credentialBytes = Convert.FromBase64String(authHeader.Parameter);
            // Splitting into at most two parts keeps colons inside the password, so "u:p:w" gives
            // user "u" and password "p:w".
            var credentials = Encoding.UTF8.GetString(credentialBytes).Split(new[] { ':' }, 2);

            // With no colon the array has one element, so indexing [1] throws, and
            // HandleAuthenticateAsync reports that as a failure.
            return new UserNameAndPassword(credentials[0], credentials[1]);
        }
    }
}
