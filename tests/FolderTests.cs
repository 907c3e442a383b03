/*
 * Checks the file manager's bookkeeping for folders and files. Folder and file rows are created
 * through SaveFolder and Save, then listed, moved, marked, renamed and deleted. Each result is
 * read back through the manager's getters or straight from the stored rows. Names come from
 * Module.Unique, and a name is reused only where a clash is the point of the test. A parent id of
 * 0 stands for the top level.
 */
using System.Linq;
using Collaboration.BelteVio.Requests;
using Xunit;
using FileRequest = Collaboration.BelteVio.Files.Requests.File;
using FolderRequest = Collaboration.BelteVio.Files.Requests.Folder;

namespace BelteVio.Tests
{
    public class FolderTests
    {
        /// <summary>
        /// Returns the new folder's id; a parent of 0 puts the folder at the top level, where
        /// GetAll(…, 0) lists it.
        /// </summary>
        private static long NewFolder(string name, long parent = 0)
            => Module.Files.SaveFolder(Module.Action(), new FolderRequest { FolderName = name, ParentId = parent }).Result.FolderId;

        /// <summary>
        /// Saves only the file's row; nothing is written at the given path.
        /// </summary>
        private static long NewFile(string name)
            => Module.Files.Save(Module.Action(), new FileRequest { FileName = name, FileType = "xlsx", FilePath = name + ".xlsx" }).Result.FileId;

        [Fact]
        public void SavedFolderAndSubfolderAreListed()
        {
            string name = Module.Unique("Reports");
            long parent = NewFolder(name), child = NewFolder(Module.Unique("Q1"), parent);
            var files = Module.Files;

            Assert.Equal(name, files.GetFolder(Module.Select(), parent).Result.FolderName);
            Assert.Contains(files.GetAll(Module.Select(), 0).Result.Folders, f => f.FolderId == parent);
            // GetFolders lists only direct children, so the parent must have exactly this one
            // subfolder.
            Assert.Equal(child, files.GetFolders(Module.Select(), parent).Result.Single().FolderId);
            Assert.Equal(child, files.GetFolderItems(Module.Select(), parent).Result.Folders.Single().FolderId);
            // Parentid on a folder's items points back to the folder above it.
            Assert.Equal(parent, files.GetFolderItems(Module.Select(), child).Result.Parentid);
            // The hierarchy is expected as the folder names from the top down, joined by "/", such
            // as parentName/childName. The child's name is read back from the store because a
            // stored name can differ from the requested one, as the next test shows.
            Assert.Equal(name + "/" + files.GetFolder(Module.Select(), child).Result.FolderName, files.GetFolderHierarchy(Module.Select(), child));
        }

        [Fact]
        public void FolderWithATakenNameGetsANewNameAndKeepsItsTitle()
        {
            string name = Module.Unique("Shared");
            NewFolder(name);
            // A second folder with the same name is stored under a different FolderName, while
            // Title keeps the name that was asked for.
            var second = Module.Files.GetFolder(Module.Select(), NewFolder(name)).Result;
            Assert.NotEqual(name, second.FolderName);
            Assert.Equal(name, second.Title);
        }

        [Fact]
        public void PriorityTogglesAFolder()
        {
            long folder = NewFolder(Module.Unique("Starred"));
            // Priority answers the new state of the mark, so the first call sets it and the second
            // one clears it.
            Assert.Equal(true, Module.Files.Priority(Module.Action(), new FileRequest { FileId = folder, FileType = "folder" }).Result);
            // The rename in between must leave the mark in place.
            Module.Files.RenameFileTitle(Module.Action(), new Rename { Id = folder, Title = Module.Unique("Starred"), Type = "folder" });
            Assert.True(Module.Files.GetFolder(Module.Select(), folder).Result.Priority);
            Assert.Equal(false, Module.Files.Priority(Module.Action(), new FileRequest { FileId = folder, FileType = "folder" }).Result);
            Assert.False(Module.Files.GetFolder(Module.Select(), folder).Result.Priority);
        }

        [Fact]
        public void PriorityMarksAFileAndAMoveKeepsItsTypeAndMark()
        {
            long folder = NewFolder(Module.Unique("Pinned")), file = NewFile(Module.Unique("pinned"));
            Assert.Equal(true, Module.Files.Priority(Module.Action(), new FileRequest { FileId = file, FileType = "file" }).Result);
            // Move takes the folder id first, then the file id.
            Module.Files.Move(Module.Action(), folder, file);
            var moved = Module.Files.GetFile(Module.Select(), file).Result;
            Assert.True(moved.Priority);
            Assert.Equal("xlsx", moved.FileType);
            // Without a FileType the call is expected to answer Failure.
            Assert.Equal(Unibase.Platform.Data.ResponseStatus.Failure, Module.Files.Priority(Module.Action(), new FileRequest { FileId = file }).Status);
        }

        [Fact]
        public void MoveFilePutsTheFileInTheFolder()
        {
            long folder = NewFolder(Module.Unique("Archive")), file = NewFile(Module.Unique("budget"));
            Module.Files.Move(Module.Action(), folder, file);
            Assert.Equal(folder, Module.Files.GetFile(Module.Select(), file).Result.FolderId);
            Assert.Contains(Module.Files.GetFiles(Module.Select(), folder).Result, f => f.FileId == file);
        }

        [Fact]
        public void DeleteMarksFileAndFolderWithStatusTwoAndUnlistsThem()
        {
            long parent = NewFolder(Module.Unique("Attic"));
            long folder = NewFolder(Module.Unique("Old"), parent), file = NewFile(Module.Unique("old"));
            // Messages are compared as the manager spells them; FileType "File" or "folder" picks
            // which kind of row is deleted.
            Assert.Equal("File Delete Succesfully", Module.Files.DeleteFile(Module.Action(), new FileRequest { FileId = file, FileType = "File" }).Message);
            Assert.Equal("Folder Delete Succesfully", Module.Files.DeleteFile(Module.Action(), new FileRequest { FileId = folder, FileType = "folder" }).Message);
            // Deleting only sets statusid to 2, and the rows stay in both tables, where Module.Row
            // finds them.
            Assert.Equal(2, Module.Row("collaborationcloud_files", "FileId", file)["statusid"]);
            Assert.Equal(2, Module.Row("collaborationcloud_folders", "FolderId", folder)["statusid"]);
            Assert.DoesNotContain(Module.Files.GetAll(Module.Select(), 0).Result.Files, f => f.FileId == file);
            Assert.Empty(Module.Files.GetFolders(Module.Select(), parent).Result);
            // GetFolder still finds a deleted folder by its id, even though the listings leave it
            // out.
            Assert.Equal(folder, Module.Files.GetFolder(Module.Select(), folder).Result.FolderId);
        }

        [Fact]
        public void ReplaceFileTitleRenamesAFolder()
        {
            long folder = NewFolder(Module.Unique("Draft"));
            string title = Module.Unique("Final");
            Module.Files.RenameFileTitle(Module.Action(), new Rename { Id = folder, Title = title, Type = "folder" });
            var renamed = Module.Files.GetFolder(Module.Select(), folder).Result;
            Assert.Equal(title, renamed.FolderName);
            Assert.Equal(title, renamed.Title);
        }

        [Fact]
        public void ReplaceFileTitleRenamesAFileAndItsDocument()
        {
            var document = Module.Upload(Module.Unique("draft"), "xlsx", Module.Xlsx(new[] { new[] { "a" } }));
            // Renaming by SourceFileId must also change the title of the uploaded document file.
            Module.Files.RenameFileTitle(Module.Action(), new Rename { Id = document.SourceFileId, Title = "Final plan", Type = "File" });
            // Moving the file to the top level after the rename must keep the new title.
            Module.Files.Move(Module.Action(), 0, document.SourceFileId);
            Assert.Equal("Final plan", Module.Files.GetFile(Module.Select(), document.SourceFileId).Result.FileTitle);
            Assert.Equal("Final plan", Module.Platform.GetDocumentFile(Module.Select(), document.DocumentFileId).Result.FileTitle);
        }

        [Theory]
        [InlineData(512, "512", "bytes")]
        [InlineData(1536, "1.5", "KB")]
        [InlineData(1023 * 1024, "0.9990234375", "MB")]
        public void FileSizeIsGivenInItsUnit(double size, string value, string unit)
            => Assert.Equal(new[] { value, unit }, Module.Files.GetFileSize(size));
    }
}
