using System;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// The command an Explorer context-menu entry sends to the client, as dwData of WM_COPYDATA or
    /// as the number after "ShellExtensionMenu" on the command line. 0 is no command. The
    /// COPYDATASTRUCT_* names are the older names of the same commands, kept for the windows that
    /// show the results.
    /// </summary>
    public enum COPYDATASTRUCT_TYPE_OF_DATA
    {
        lockCommand = 1,
        unlockOwner,
        unlockByOther,
        sharecommand,
        publishcommand,
        lockListCommand,
        publishListCommand,
        shareListCommand,
        dropboxListCommand,
        dropboxFileDropPageCommand,
        search,
        publicFileWithOthers,
        copyPublicURLs,
        SharingFileWithOthers,
        EditingSharingFileOrFolder,
        resharingPathWithOthers,
        editingResharingPath,
        createQuickShareLink,
        editingQuickshareLink,
        getFileDropBox,
        editingFileDropBox,
        previewFile,
        createFolder,
        renameItem,

        COPYDATASTRUCT_OF_SHAREFILE = createQuickShareLink,
        COPYDATASTRUCT_OF_CREATE_FILE_DROP_BOX_LINK = getFileDropBox,
        COPYDATASTRUCT_OF_COPY_FILE_DROP_BOX_LINK = editingFileDropBox,
        COPYDATASTRUCT_TYPE_OF_STRING_PUBLISH = copyPublicURLs,
        COPYDATASTRUCT_TYPE_OF_STRING_PUBLISH_CLOUDSYNC = publicFileWithOthers,
    }
}
