/*
 * Runs the web app as a Windows service. It binds AuthOptions from configuration and registers
 * singleton user and tray icon services, controllers and a basic authentication scheme. It then
 * maps the controllers behind authentication and authorization.
 */
using Choice.AppCenter.Middleware;
using Choice.AppCenter.Options;
using Choice.AppCenter.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseWindowsService();

builder.Services.Configure<AuthOptions>(builder.Configuration.GetSection(nameof(AuthOptions)));
builder.Services.AddSingleton<IUserServices, UserServices>();
builder.Services.AddSingleton<ITrayIconService, TrayIconService>();
builder.Services.AddControllers();
builder.Services.AddAuthentication("BasicAuthentication")
    .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>("BasicAuthentication", null);
builder.Services.AddAuthorization();

var app = builder.Build();
// Authentication has to come before authorization, so the basic scheme has already set the user
// when endpoint policies are checked.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();
