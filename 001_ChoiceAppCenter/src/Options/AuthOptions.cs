using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System.Runtime.Versioning;

namespace Choice.AppCenter.Options
{
}
