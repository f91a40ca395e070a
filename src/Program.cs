/*
 * Registers controllers, a singleton TokkoLiteDB and a Property-to-PropertyDTO AutoMapper map,
 * then serves controller routes.
 */
using FENLEVIA.UI.Web.Common.Model;
using FENLEVIA.UI.Web.DataAccess;
using FENLEVIA.UI.Web.ViewModels;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddSingleton<TokkoLiteDB>();
builder.Services.AddAutoMapper(cfg => cfg.CreateMap<Property, PropertyDTO>());

var app = builder.Build();

app.MapControllers();

app.Run();
