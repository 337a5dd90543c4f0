using System.Text.Json;

namespace Metis.Domain.Common
{
    /// <summary>
    /// The files of a file control, kept in its value as JSON: each with its name, size, type and
    /// where the server stores it, and whether it is new or to be deleted.
    /// </summary>
    public class FileValueManager
    {
        public List<FileValueInfo> Files { get; set; } = new List<FileValueInfo>();

        public FileValueInfo this[int index] => index >= 0 && index < Files.Count ? Files[index] : null;

        public void Add(FileValueInfo file)
        {
            Files.Add(file);
        }

        /// <summary>
        /// Reads a control value; an empty or unreadable value gives no files.
        /// </summary>
        public static FileValueManager GetItem(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return new FileValueManager();
            try
            {
                return new FileValueManager { Files = JsonSerializer.Deserialize<List<FileValueInfo>>(value, JsonSerializerOptions.Web) ?? new List<FileValueInfo>() };
            }
            catch (JsonException)
            {
                return new FileValueManager();
            }
        }

        public override string ToString()
        {
            return JsonSerializer.Serialize(Files, JsonSerializerOptions.Web);
        }
    }

    public class FileValueInfo
    {
        public FileValueInfo() { }

        public FileValueInfo(string fileName, long size, string contentType, bool isNew = false)
        {
            FileName = fileName;
            Size = size;
            ContentType = contentType;
            IsNew = isNew;
            StorePath = DateTime.UtcNow.ToString("yyyyMMdd");
            StoreName = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
        }

        public string FileName { get; set; }
        public long Size { get; set; }
        public string ContentType { get; set; }
        public string StorePath { get; set; }
        public string StoreName { get; set; }
        public bool IsNew { get; set; }
        public bool ToBeDelete { get; set; }
    }
}
