// Stand-in for the host's part of the Unibase platform, which loads a module ("app") and serves it: the
// platform is not to be had here. The loader runs the platform's own registrations, then the module's
// dependency and startup providers; the dispatchers run a manager method by its attribute's MethodName
// and a form action by its FormActionName; UnibaseHost serves them, the upload and the module's hubs.
// Sign-in is not rebuilt: the caller's identity comes from the X-Tenant-Id, X-User-Id and X-User-Name headers.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Unibase.Configurations;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Communications.Core;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Membership.Managers;

namespace Unibase.Platform.Hosting
{
    public static class ModuleLoader
    {
        private static readonly HashSet<Assembly> Loaded = new HashSet<Assembly>();
        private static readonly JsonSerializerSettings ExpandoSettings = new JsonSerializerSettings { Converters = { new ExpandoObjectConverter() } };

        /// <summary>Loads a module once: the platform's registrations, then the module's providers.</summary>
        public static void Load(Assembly module)
        {
            lock (Loaded)
            {
                if (!Loaded.Add(module)) return;
                var container = DependencyConfig.Container;
                container.RegisterType<Files.Managers.IFileManager, Files.Managers.FileManager>();
                container.RegisterType<IAppManager, AppManager>();
                container.RegisterType<IIdentityManager, IdentityManager>();
                string name = module.GetName().Name.Split('.').Last();
                AppManager.Install($"Unibase_Platform_Forms_{name}_App_{name}");
                foreach (var provider in Instances<IDependencyProvider>(module)) provider.BuildContainer(container);
                foreach (var provider in Instances<IStartupProvider>(module)) provider.Initialize();
            }
        }

        public static List<HubPattern> Hubs(Assembly module) => Instances<IHubProvider>(module).SelectMany(p => p.Map()).ToList();

        private static IEnumerable<T> Instances<T>(Assembly module)
            => module.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                     .Select(t => (T)Activator.CreateInstance(t, nonPublic: true));

        /// <summary>Runs the manager method whose attribute names <paramref name="methodName"/>.</summary>
        public static object RunMethod(Assembly module, string methodName, UserIdentity identity, Func<string, string> query, string body)
        {
            var method = module.GetTypes().SelectMany(t => t.GetMethods())
                .FirstOrDefault(m => string.Equals(m.GetCustomAttribute<DataSourceMethodAttribute>()?.MethodName, methodName, StringComparison.OrdinalIgnoreCase))
                ?? throw new KeyNotFoundException("No method " + methodName);
            var attribute = method.GetCustomAttribute<DataSourceMethodAttribute>();
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            args[0] = parameters[0].ParameterType == typeof(SelectRequest) ? new SelectRequest { Identity = identity } : new ActionRequest { Identity = identity };
            var names = new[] { attribute.HasIdValue ? "id" : null, attribute.ParamName1, attribute.ParamName2 }.Where(n => n != null).ToList();
            for (int i = 1; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                args[i] = i - 1 < names.Count ? Convert.ChangeType(query(names[i - 1]), type)
                    : JsonConvert.DeserializeObject(string.IsNullOrEmpty(body) ? "{}" : body, type, ExpandoSettings);
            }
            try { return method.Invoke(Activator.CreateInstance(method.DeclaringType), args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>Runs the form action named <paramref name="actionName"/> in a transaction of its own.</summary>
        public static ActionResponse<ExpandoObject> RunFormAction(Assembly module, string actionName, UserIdentity identity, object idValue, string body)
        {
            var provider = Instances<IFormActionProvider>(module)
                .FirstOrDefault(p => string.Equals(p.FormActionName, actionName, StringComparison.OrdinalIgnoreCase))
                ?? throw new KeyNotFoundException("No form action " + actionName);
            var obj = JsonConvert.DeserializeObject<ExpandoObject>(body, ExpandoSettings);
            var fields = (IDictionary<string, object>)obj;
            var docParameters = fields.TryGetValue("DocParameters", out object value)
                ? JsonConvert.DeserializeObject<List<DocParameter>>(JsonConvert.SerializeObject(value), ExpandoSettings)
                : new List<DocParameter>();
            fields["DocParameters"] = docParameters;
            var request = new ActionRequest { Identity = identity };
            using (var transaction = request.BeginTransaction())
            {
                try
                {
                    long defaultPKValue = 0;
                    var response = provider.Execute(request, idValue, obj, docParameters, ref defaultPKValue);
                    if (response.Status == ResponseStatus.Failure) request.RollbackTransaction();
                    else request.CommitTransaction();
                    return response;
                }
                catch
                {
                    request.RollbackTransaction();
                    throw;
                }
            }
        }
    }

    public static class UnibaseHost
    {
        /// <summary>A web app that serves the module: its API, form actions, the upload and its hubs.</summary>
        public static WebApplication Build(string[] args, Assembly module)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddSignalR();
            var app = builder.Build();
            string dataFolder = app.Configuration["DataFolder"];
            if (!string.IsNullOrEmpty(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
                Directory.SetCurrentDirectory(dataFolder);
            }
            ConfigurationRegistry.Configuration = app.Configuration;
            HubHelper.Services = app.Services;
            ModuleLoader.Load(module);
            var mapHub = typeof(HubEndpointRouteBuilderExtensions).GetMethod(nameof(HubEndpointRouteBuilderExtensions.MapHub), new[] { typeof(IEndpointRouteBuilder), typeof(string) });
            foreach (var hub in ModuleLoader.Hubs(module))
                mapHub.MakeGenericMethod(hub.Hub).Invoke(null, new object[] { app, hub.Pattern });

            app.MapPost("/api/platform/upload", context => Answer(context, (identity, body) =>
            {
                var files = JsonConvert.DeserializeObject<List<Files.Requests.File>>(body);
                var manager = DependencyConfig.Resolve<Files.Managers.IFileManager>();
                long documentId = manager.SaveFileControlData(new ActionRequest { Identity = identity }, files, false, files.FirstOrDefault()?.FileName, 0);
                return manager.GetDocumentFiles(new SelectRequest { Identity = identity }, documentId);
            }));
            app.MapPost("/api/forms/{action}", context => Answer(context, (identity, body) =>
                ModuleLoader.RunFormAction(module, (string)context.Request.RouteValues["action"], identity, context.Request.Query["id"].FirstOrDefault(), body)));
            app.MapMethods("/api/{method}", new[] { "GET", "POST" }, context => Answer(context, (identity, body) =>
                ModuleLoader.RunMethod(module, (string)context.Request.RouteValues["method"], identity, name => context.Request.Query[name].FirstOrDefault(), body)));
            return app;
        }

        private static async System.Threading.Tasks.Task Answer(HttpContext context, Func<UserIdentity, string, object> run)
        {
            var headers = context.Request.Headers;
            var identity = new UserIdentity
            {
                TenantId = long.TryParse(headers["X-Tenant-Id"], out long tenant) ? tenant : 1,
                UserId = long.TryParse(headers["X-User-Id"], out long user) ? user : 1,
                Name = headers["X-User-Name"].FirstOrDefault() ?? "user"
            };
            string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            object result;
            try { result = run(identity, body); }
            catch (Exception e)
            {
                context.Response.StatusCode = e is KeyNotFoundException ? 404 : 500;
                result = new { error = e.Message };
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(result));
        }
    }
}
