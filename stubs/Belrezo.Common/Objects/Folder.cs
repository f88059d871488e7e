// Stand-in for Belrezo.Common.Objects.Folder (maker's library, not served by any registry): only the members the client uses.
using System;
using System.Data;

namespace Belrezo.Common.Objects
{
    [Serializable]
    public class Folder
    {
        public Folder()
        {
        }

        /// <summary>
        /// Reads a nev_folders or vw_nev_folder_tree row (folderId, parentFolderId, folderName,
        /// dateCreated, dateLastModified, categoryId). The view lacks the dates and the category,
        /// which then keep their defaults.
        /// </summary>
        public Folder(DataRow row)
        {
            FolderId = RowReader.GetGuid(row, "folderId");
            ParentFolderId = RowReader.GetNullableGuid(row, "parentFolderId");
            FolderName = RowReader.GetString(row, "folderName");
            DateCreated = RowReader.GetDateTime(row, "dateCreated");
            DateLastModified = RowReader.GetDateTime(row, "dateLastModified");
            CategoryId = RowReader.GetNullableUInt(row, "categoryId");
        }

        public Guid FolderId { get; set; }
        public Guid? ParentFolderId { get; set; }
        public string FolderName { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateLastModified { get; set; }
        public uint? CategoryId { get; set; }
    }
}
