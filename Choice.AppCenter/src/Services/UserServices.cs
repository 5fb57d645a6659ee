using Choice.AppCenter.Models;
using Choice.AppCenter.Options;
using Microsoft.Extensions.Options;

namespace Choice.AppCenter.Services
{
    public class UserServices : IUserServices
    {
        private readonly IOptionsMonitor<AuthOptions> _authOptions;

        public UserServices(IOptionsMonitor<AuthOptions> authOptions)
        {
            _authOptions = authOptions;
        }

        /// <summary>
        /// A User for the submitted name and password when they are the configured ones, else null.
        /// </summary>
        public User Authenticate(UserNameAndPassword usernameAndPassword)
        {
            var options = _authOptions.CurrentValue;
            if (usernameAndPassword.UserName != options.UserName || usernameAndPassword.Password != options.Password)
            {
                return null;
            }

            return new User(1, usernameAndPassword);
        }
    }
}
