using System.Text;

namespace TALRORO.Common.Util
{
    public static class RDPMethod
    {
        /// <summary>A device ID in groups of three for reading: "123456789" gives "123 456 789".</summary>
        public static string GetIDWithSpace(string id)
        {
            if (string.IsNullOrEmpty(id))
                return id;
            id = id.Replace(" ", string.Empty);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < id.Length; i++)
            {
                if (i > 0 && i % 3 == 0)
                    sb.Append(' ');
                sb.Append(id[i]);
            }
            return sb.ToString();
        }
    }
}
