/*
 * One entry in a folder listing: name, path, byte length, a preformatted size string, and
 * `IsFile`, which defaults to true, so folder entries must set it to false.
 */
using PlatformAbstraction;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace BusinessLogic.WebRTC.Transfer.filefolder
{
    public class OneFolderZOneItem
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsFile { get; set; } = true;

        public long Length { get; set; }

        public string SizeStr { get; set; }
    }
}
