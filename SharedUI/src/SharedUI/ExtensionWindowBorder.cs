namespace SharedUI
{
    /// <summary>The constructor of the frame drawn around a shared app window; the rest is in ExtensionWindowBorder.axaml.cs.</summary>
    public partial class ExtensionWindowBorder
    {
        public ExtensionWindowBorder()
        {
            InitializeComponent();
            PointerPressed += DragAndMoveWindowEvent;
            PointerReleased += Window_PointerReleased;
        }
    }
}
