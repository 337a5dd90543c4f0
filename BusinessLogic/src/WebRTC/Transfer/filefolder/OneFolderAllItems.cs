/*
 * Holds one folder's listing split into empty subfolders and files, and lets callers address both
 * lists as one sequence, with the empty folders first.
 */
using BusinessLogic.WebRTC.Transfer;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace BusinessLogic.WebRTC.Transfer.filefolder
{
    public class OneFolderAllItems
    {
        public List<OneFolderZOneItem> EmptyFolders { get; set; } = new List<OneFolderZOneItem>();

        public List<OneFolderZOneItem> Files { get; set; } = new List<OneFolderZOneItem>();


        /// <summary>
        /// With 2 empty folders and 3 files, index 1 gives `EmptyFolders[1]`, index 3 gives
        /// `Files[1]`, and index 5 or -1 gives null.
        /// </summary>
        public OneFolderZOneItem GetItemByIndex(int index)
        {
            int total = EmptyFolders.Count + Files.Count;
            if (index < 0 || index >= total)
                return null;

            if (index < EmptyFolders.Count)
            {
                return EmptyFolders[index];
            }
            else
            {
                int fileIndex = index - EmptyFolders.Count;
                return Files[fileIndex];
            }
        }
    }
}
