/*
 * Runs a stored procedure that adds resources to a location's schedule on a per-company database.
 * AddResource builds the connection string from server and company, turns the resource ids into a
 * comma-separated string and passes it with the location, date and time range. It wraps the result
 * in a Response tagged with "Location.AddResource".
 */
using Choice.Lib.Models;
using pelviTor.Base;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using System.Text.Json;
using System.Net.Http;
using Choice.Lib.Exceptions;

namespace Choice.Lib.Managers {
    public class LocationManager : ILocationManager {
        private readonly ILogger<LocationManager> _logger;
        private readonly AppConfiguration _choiceConfiguration;
        private readonly IDbConnectionFactory _dbConnectionFactory;

        public string AddResourceWebServiceMethod => "Location.AddResource";

        public LocationManager(
            ILogger<LocationManager> logger,
            IDbConnectionFactory dbConnectionFactory,
            AppConfiguration choiceConfiguration) {
            // A null dependency fails construction here rather than later as a null reference.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _dbConnectionFactory = dbConnectionFactory ?? throw new ArgumentNullException(nameof(dbConnectionFactory));
            _choiceConfiguration = choiceConfiguration ?? throw new ArgumentNullException(nameof(choiceConfiguration));
        }

        public async Task<Response> AddResource(AddResourceRequest request, string server, string company) {
            // The connection is created outside the try, so errors from getting the connection
            // string or the connection reach the caller instead of becoming an exception Response.
            using (IDbConnection cn = this._dbConnectionFactory.GetDbConnection(this._choiceConfiguration.GetCompanyConnectionString(server, company))) {
                try {
                    var csv = ResourceListToParameter(request.ResourceList);
                    var parameters = new {
                        location_eid = request.LocationEid, 
                        schedule_date = request.ScheduleDate, 
                        resource_csv_list = csv,
                        start_time = request.StartTime,
                        end_time = request.EndTime
                    };

                    int result = await cn.ExecuteAsync("isp_location_add_resource", parameters, null, null, CommandType.StoredProcedure);
                    // The row count returned by ExecuteAsync becomes the message text.
                    return new Response(true, result.ToString(), ResponseStatus.Ok, AddResourceWebServiceMethod, false, null);
                }
                catch (Exception e) {
                    this._logger.LogError(e, nameof(LocationManager));
                    // Failures are not rethrown. They return as a Response with
                    // ResponseStatus.Exception, the exception message and the exception itself.
                    return new Response(false, e.Message, ResponseStatus.Exception, AddResourceWebServiceMethod, true, e);
                }
            }
        }

        /// <summary>
        /// Each id is appended with a trailing comma, and then the last character is removed. For
        /// example, [3, 7, 12] gives "3,7,12," and then "3,7,12". An empty list stays "". A null
        /// list makes ToList throw.
        /// </summary>
        internal static string ResourceListToParameter(IEnumerable<int> list) {
            string result = "";
            list.ToList().ForEach(i => { result += i.ToString() + ","; });
            if (result.Length > 0) {
                result = result.Remove(result.Length - 1, 1);
            }
            return result;
        }

        internal static string StartTimeToParameter(TimeSpan span) {
            // Hours and minutes are joined by an escaped colon, so 9 hours 5 minutes gives
            // "09:05".
            return span.ToString("hh\\:mm");
        }
    }
}
