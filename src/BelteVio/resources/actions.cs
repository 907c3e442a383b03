/*
 * Builds this module's action keys. Each UniqueKey combines the shared company, module type,
 * module and app values with UniqueType.Action and a distinct action name.
 */
using Unibase.Platform.Keys;

namespace Collaboration.BelteVio.Resources
{
    /// <summary>
    /// These are mutable public statics that Actions reads during its own static initialization, so
    /// changing them later does not alter keys already built.
    /// </summary>
    internal static class KeyParameters
    {
        public static string Company = "Collaboration";
        public static ModuleType ModuleType = ModuleType.Application;
        public static string Module = "BelteVio";
        public static string App = "BelteVio";
    }

    public static class Actions
    {
        public static UniqueKey CreateFolder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "CreateFolder");
        /// <summary>
        /// The Pre and Post variants are separate keys that differ only by name.
        /// </summary>
        public static UniqueKey FileSharePre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "FileSharePre");
        public static UniqueKey FileSharePost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "FileSharePost");
        public static UniqueKey SharePre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "SharePre");
    }
}
