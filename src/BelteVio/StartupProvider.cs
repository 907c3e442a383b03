/*
 * Registers this module's file manager and a named file provider with the dependency container. At
 * startup it subscribes a handler to File.OnFileCreated. The handler turns a newly created file
 * into JSON according to its document group. Excel files go through SheetHelper and are optionally
 * split into chunks, Word files go through DocHelper, and any other group yields an empty string.
 */
using Collaboration.BelteVio.Helpers;
using Collaboration.BelteVio.Managers;
using System;
using Unibase.Dependency;
using Unibase.Platform.Files.Infos;

namespace Collaboration.BelteVio
{
    internal class BelteVioDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IFileManager, FileManager>();
            // This is a named registration, so a lookup needs the name "BelteVioFileProvider" to
            // get this class.
            container.RegisterType<Unibase.Platform.Files.Providers.IFileProvider, Providers.BelteVioFileProvider>("BelteVioFileProvider");
        }
    }
    public class BelteVioStartupProvider : IStartupProvider
    {
        public void Initialize()
        {
            // Each call adds the handler again, so Initialize should run only once or every new
            // file is converted once per call.
            File.OnFileCreated += GetFileJson;
        }

        private string GetFileJson(string filePath, string documentgroup, string chunkfilepath)
        {
            string json = string.Empty;
            try
            {
                // The group names are compared exactly and case-sensitively, so "excel" gets the
                // empty result.
                if (documentgroup == "Excel")
                {
                    json = SheetHelper.ToJson(filePath);
                    // Chunking happens only when a chunk path is given, and the full JSON is
                    // returned either way.
                    if (!string.IsNullOrEmpty(chunkfilepath))
                    {
                        FileManager.Chunks(json, chunkfilepath);
                    }
                }
                else if (documentgroup == "Word")
                {
                    json = DocHelper.FileDataFromPath(filePath);
                }
            }
            catch (Exception)
            {

                // The rethrow passes the original exception unchanged to whoever raised the event.
                throw;
            }
            return json;
        }
    }
}
