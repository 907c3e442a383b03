/*
 * Implements the platform's file-provider contract for a cloud storage service identified by the
 * FilesProviders.DropBoxCloud key. Downloading, reading and streaming all throw
 * NotSupportedException, so callers cannot use those operations through this provider.
 */
using Collaboration.BelteVio.Requests;
using System.IO;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Files.Enums;
using Unibase.Platform.Files.Infos;
using Unibase.Platform.Files.Providers;
using Unibase.Platform.Files.Resources;
using Unibase.Platform.Keys;
using File = Unibase.Platform.Files.Infos.File;

namespace Collaboration.BelteVio.Providers
{
    internal class DropBoxCloudFileProvider : IFileProvider
    {
        public string AssemblyName
        {
            get
            {
                // The assembly-qualified name includes the namespace, type name and assembly
                // identity, so moving or renaming the class changes this value.
                return GetType().AssemblyQualifiedName;
            }
        }

        public string ProviderName => "DropBox";

        public string Description => "File Provider for DropBox";

        public UniqueKey UniqueId
        {
            get
            {
                // The provider's identity is this shared key, not the ProviderName text, so
                // renaming the display name leaves lookups by key unaffected.
                return FilesProviders.DropBoxCloud;
            }
        }

        public Stream DownloadFile(string data)
        {
            throw new System.NotSupportedException();
        }

        public string GetFile(Stream stream, FileType filetype, string filepath)
        {
            throw new System.NotSupportedException();
        }

        public Stream GetStream(string data)
        {
            throw new System.NotSupportedException();
        }

        public ActionResponse<File> SaveFile(ActionRequest request, Unibase.Platform.Files.Requests.File obj)
        {
            return null;
        }
    }
}
