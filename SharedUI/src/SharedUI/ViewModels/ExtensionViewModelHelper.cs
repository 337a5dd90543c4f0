/*
 * Holds three mutually exclusive selection flags and a title as reactive properties, reachable
 * through one static instance, so bound views can follow which app-selection action is current.
 * Update maps an action value to a single true flag. Every setter goes through
 * RaiseAndSetIfChanged, so observers are notified only for values that actually change.
 */
using ReactiveUI;
using static SharedUI.ExtensionFloatingWindow;

namespace SharedUI.ViewModels
{
    public class ExtensionViewModelHelper : ReactiveObject
    {
        /// <summary>
        /// Created once when the type is first used. The constructor stays public, so separate
        /// instances can also exist, and they do not share this one's state.
        /// </summary>
        private static readonly ExtensionViewModelHelper _instance = new ExtensionViewModelHelper();
        public static ExtensionViewModelHelper Instance
        {
            get
            {
                return _instance;
            }
        }


        private bool _isAppToDefaultShare;
        private bool _isAppForToken;
        private bool _isAppForGroup;
        private string _title;


        /// <summary>
        /// Starts in the same state that Update gives for SelectAppToDefaultShare. Title starts
        /// null.
        /// </summary>
        public ExtensionViewModelHelper()
        {
            _isAppToDefaultShare = true;
            _isAppForToken = false;
            _isAppForGroup = false;
        }
        public bool IsAppToDefaultShare
        {
            get
            {
                return _isAppToDefaultShare;
            }

            set { this.RaiseAndSetIfChanged(ref _isAppToDefaultShare, value); }
        }
        public bool IsAppForToken
        {
            get
            {
                return _isAppForToken;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _isAppForToken, value);
            }
        }
        public bool IsAppForGroup
        {
            get
            {
                return _isAppForGroup;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _isAppForGroup, value);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set { this.RaiseAndSetIfChanged(ref _title, value); }
        }

        /// <summary>
        /// Each case assigns the three flags one after another, so subscribers can briefly see an
        /// in-between state. For example, all three are false for a moment while switching from
        /// default share to token. An action value that matches no case leaves every flag
        /// unchanged.
        /// </summary>
        public void Update(Extension_Action_Type type)
        {
            switch (type)
            {
                case Extension_Action_Type.SelectAppToDefaultShare:
                    {
                        IsAppToDefaultShare = true;
                        IsAppForToken = false;
                        IsAppForGroup = false;
                    }
                    break;
                case Extension_Action_Type.SelectAppForToken:
                    {
                        IsAppToDefaultShare = false;
                        IsAppForToken = true;
                        IsAppForGroup = false;
                    }
                    break;
                case Extension_Action_Type.SelectAppForGroup:
                    {
                        IsAppToDefaultShare = false;
                        IsAppForToken = false;
                        IsAppForGroup = true;
                    }
                    break;
            }
        }
    }
}
