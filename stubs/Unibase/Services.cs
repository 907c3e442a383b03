// Stand-in for the Unibase platform's other services the module calls (keys, configuration, apps,
// identity, mail, file helper, form actions, API attributes, hubs): the platform is not to be had here.
// Each does its work for real on this machine; the mail server is replaced by files under outbox/.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Keys
{
    public enum ModuleType { Platform, Application }

    public enum UniqueType { Action, Provider }

    public class UniqueKey
    {
        public UniqueKey(string company, ModuleType moduleType, string module, string app, UniqueType uniqueType, string name)
        {
            Key = string.Join("_", company, moduleType, module, app, uniqueType, name);
        }
        public string Key { get; }
        public override string ToString() => Key;
    }
}

namespace Unibase.Configurations
{
    public static class ConfigurationRegistry
    {
        /// <summary>The host's configuration.</summary>
        public static IConfiguration Configuration { get; set; }
    }
}

namespace Unibase.Platform.DataSources.Attributes
{
    public abstract class DataSourceMethodAttribute : Attribute
    {
        public string ApiName { get; set; }
        public string AppName { get; set; }
        public string Description { get; set; }
        public string ModuleName { get; set; }
        public string UniqueName { get; set; }
        public string MethodName { get; set; }
        public string PackageName { get; set; }
        public string ParamName1 { get; set; }
        public string ParamName2 { get; set; }
        public bool HasIdValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SelectMethodAttribute : DataSourceMethodAttribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionMethodAttribute : DataSourceMethodAttribute { }
}

namespace Unibase.Platform.Apps.Managers
{
    public class InstalledApp
    {
        public long InstalledAppId { get; set; }
    }

    public interface IAppManager
    {
        SelectResponse<InstalledApp> GetInstalledApp(SelectRequest request, string name);
    }

    internal class AppManager : IAppManager
    {
        private static readonly Dictionary<string, long> Installed = new Dictionary<string, long>();

        internal static void Install(string name)
        {
            lock (Installed) if (!Installed.ContainsKey(name)) Installed[name] = Installed.Count + 1;
        }

        public SelectResponse<InstalledApp> GetInstalledApp(SelectRequest request, string name)
        {
            lock (Installed)
                return new SelectResponse<InstalledApp>
                {
                    Result = Installed.TryGetValue(name, out long id) ? new InstalledApp { InstalledAppId = id } : null
                };
        }
    }
}

namespace Unibase.Platform.Membership.Managers
{
    public class User
    {
        public string UserName { get; set; }
    }

    public interface IIdentityManager
    {
        SelectResponse<User> GetUser(SelectRequest request, long userId);
    }

    // Sign-in is not rebuilt: a user is known by the name the request's identity carries.
    internal class IdentityManager : IIdentityManager
    {
        public SelectResponse<User> GetUser(SelectRequest request, long userId)
            => new SelectResponse<User>
            {
                Result = request.Identity?.UserId == userId ? new User { UserName = request.Identity.Name } : null
            };
    }
}

namespace Unibase.Helpers.EmailHelper
{
    /// <summary>Mail server stand-in: each mail becomes a file under outbox/.</summary>
    public static class EmailHelper
    {
        public static bool SendMailToRegisterTenant(string to, string subject, string body, List<string> attachments)
        {
            Directory.CreateDirectory("outbox");
            var lines = new List<string> { "To: " + to, "Subject: " + subject, "", body, "" };
            foreach (string attachment in attachments ?? new List<string>())
            {
                if (!System.IO.File.Exists(attachment)) throw new FileNotFoundException("Attachment not found", attachment);
                lines.Add("Attachment: " + Path.GetFileName(attachment));
            }
            System.IO.File.WriteAllLines(Path.Combine("outbox", DateTime.UtcNow.ToString("yyyyMMddHHmmssfffffff") + "-" + Guid.NewGuid().ToString("N") + ".eml"), lines);
            return true;
        }
    }
}

namespace Unibase.Helpers.FileHelper.Infos
{
    public class File
    {
        public string FileName { get; set; }
        public string FileData { get; set; }
    }
}

namespace Unibase.Helpers.FileHelper
{
    public static class FileHelper
    {
        public static Infos.File GetBase64(string path)
            => new Infos.File { FileName = Path.GetFileName(path), FileData = Convert.ToBase64String(System.IO.File.ReadAllBytes(path)) };
    }
}

namespace Unibase.Platform.Forms.Requests
{
    public class DocParameter
    {
        public string DocType { get; set; }
        public ExpandoObject Parameters { get; set; }
    }
}

namespace Unibase.Platform.Forms.Providers
{
    public interface IFormActionProvider
    {
        string ControllerClass { get; }
        string FormActionName { get; }
        string Description { get; }
        UniqueKey UniqueId { get; }
        int ActionType { get; }
        List<UniqueKey> AppliedApps { get; }
        ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue);
    }
}

namespace Unibase.Platform.Communications.Core
{
    public class HubPattern
    {
        public string Pattern { get; set; }
        public Type Hub { get; set; }
    }

    public interface IHubProvider
    {
        List<HubPattern> Map();
    }

    public static class HubHelper
    {
        /// <summary>The running app's services, set by the host.</summary>
        public static IServiceProvider Services { get; set; }

        public static IHubContext<THub> Get<THub>() where THub : Hub => Services.GetRequiredService<IHubContext<THub>>();
    }
}
