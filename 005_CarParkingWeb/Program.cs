/*
 * The fee server: reads appsettings.json into AppSetting.Configuration, registers the AutoMapper
 * maps before the first manager is made, creates or repairs the database, then listens on the
 * configured Urls.
 */
using CarParking.Comm;
using CarParking.DAL;

var builder = WebApplication.CreateBuilder(args);
AppSetting.Configuration = builder.Configuration;
AutoMap.RegisterMappings();
ParkContext.EnsureInitialized();

var app = builder.Build();
app.Run();
