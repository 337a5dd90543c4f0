
namespace SharedUI
{
    public class TokenItem
    {
        /// <summary>
        /// Defaults describe an unshared, unchecked item; Token stays null and WndHandle zero until
        /// assigned.
        /// </summary>
        public TokenItem()
        {
            Name = "";
            Status = "Not shared";
            IsChecked = false;
            IsShared = false;
        }

        public bool IsChecked { get; set; }
        public bool IsShared { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public int WndHandle { get; set; }
        public string Token { get; set; }
    }
}
