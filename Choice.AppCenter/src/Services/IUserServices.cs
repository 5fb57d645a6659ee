/*
 * Defines the contract for checking a user name and password and returning the matching User.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using Choice.AppCenter.Models;

namespace Choice.AppCenter.Services
{
    public interface IUserServices
    {
        User Authenticate(UserNameAndPassword usernameAndPassword);
    }
}
