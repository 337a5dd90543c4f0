/*
 * Keeps a thread-safe set of paths that are currently downloading, each mapped to a
 * DownloadFileInfo built from that path. Callers Add a path when its download starts and Remove it
 * when it ends. Contains and GetFilePath look up single entries. HasDownloadInParentPath and
 * GetDownloadsInParentPath use GetParentPath to find the folder that holds a given path, then scan
 * every key for that folder prefix.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.MainUI.ShellMenu;

public class DownloadFileTracker
{
    private ConcurrentDictionary<string, DownloadFileInfo> downloadDict;

    public DownloadFileTracker()
    {
        // Keys compare with OrdinalIgnoreCase, so "C:\A.txt" and "c:\a.txt" count as one entry.
        downloadDict = new ConcurrentDictionary<string, DownloadFileInfo>(StringComparer.OrdinalIgnoreCase);
    }

    public void Add(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }


        var info = new DownloadFileInfo(path);
        // Adding a path that is already tracked replaces its info with a fresh one instead of
        // failing, so the count does not grow.
        downloadDict.AddOrUpdate(path, info, (key, oldValue) => info);
        LogUtil.LogInfo($"DownloadFileTracker: Added download path '{path}', total {downloadDict.Count} downloading files");
    }

    public bool Contains(string path)
    {
        if (string.IsNullOrEmpty(path))
            return false;



        return downloadDict.ContainsKey(path);
    }

    public string GetFilePath(string path)
    {
        // Null or empty input and unknown paths both return an empty string, so the result alone
        // cannot tell them apart.
        if (string.IsNullOrEmpty(path))

            return "";
        if (downloadDict.TryGetValue(path, out var entryInfo))
        {
            return entryInfo.FilePath;
        }
        return "";

    }


    public void Remove(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }


        // Logs only when an entry was actually removed, so removing an unknown path is silent.
        if (downloadDict.TryRemove(path, out var _))
        {
            LogUtil.LogInfo($"DownloadFileTracker: Removed download path '{path}', total {downloadDict.Count} downloading files");
        }
    }

    public List<string> GetAllPaths()
    {
        var paths = new List<string>();
        // Enumerating a ConcurrentDictionary takes no lock, so the list is a snapshot that may
        // miss adds or removals made during the loop.
        foreach (var kvp in downloadDict)
        {
            paths.Add(kvp.Key);
        }
        return paths;
    }

    private string GetParentPath(string fullPath)
    {
        if (string.IsNullOrEmpty(fullPath))
        {
            return "";
        }

        // Forward slashes become backslashes, so "C:/a/b.txt" becomes "C:\a\b.txt" and its parent
        // is "C:\a".
        var normalized = fullPath.Replace("/", "\\");
        var separator = "\\";


        var lastIndex = normalized.LastIndexOf(separator);

        // Special case: if this is a UNC root (like \\server), check if next char is \
        if (lastIndex == 1 && normalized.StartsWith("\\\\"))
        {
            // For UNC root \\server, there's no parent on file system level
            return "\\\\";
        }

        if (lastIndex >= 0)
        {
            var parent = normalized.Substring(0, lastIndex);
            // Handle root case: if parent is empty, return root
            if (parent == "")
            {
                return "\\";
            }
            return parent;
        }

        // A path with no separator at all, such as "file.txt", also gets the root "\".
        return "\\";
    }

    public bool HasDownloadInParentPath(string fullPath)
    {
        if (string.IsNullOrEmpty(fullPath))
        {
            return false;
        }

        var parentPath = GetParentPath(fullPath);
        // The trailing separator makes parent "C:\a" match "C:\a\x" but not "C:\ab\x". A parent
        // that already ends in "\", such as the root, is used as it is.
        var parentPathWithSeparator = parentPath.EndsWith("\\") ? parentPath : parentPath + "\\";

        foreach (var kvp in downloadDict)
        {
            // The prefix test also matches files in deeper subfolders of the parent, not only
            // siblings of fullPath.
            if (kvp.Key.StartsWith(parentPathWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                LogUtil.LogInfo($"DownloadFileTracker: Found downloading file '{kvp.Key}' in parent path '{parentPathWithSeparator}' of '{fullPath}'");
                return true;
            }
        }

        return false;
    }

    public List<string> GetDownloadsInParentPath(string fullPath)
    {
        var result = new List<string>();
        if (string.IsNullOrEmpty(fullPath))
        {
            return result;
        }

        var parentPath = GetParentPath(fullPath);
        var parentPathWithSeparator = parentPath.EndsWith("\\") ? parentPath : parentPath + "\\";

        foreach (var kvp in downloadDict)
        {
            if (kvp.Key.StartsWith(parentPathWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                result.Add(kvp.Key);
            }
        }

        return result;
    }

    public void Clear()
    {
        // The count is read before clearing so the log can report how many entries were dropped.
        var count = downloadDict.Count;
        downloadDict.Clear();
        LogUtil.LogInfo($"DownloadFileTracker: Cleared all {count} download paths");
    }
}
