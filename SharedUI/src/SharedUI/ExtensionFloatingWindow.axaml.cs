/*
 * A floating window that sits beside another window, whose integer handle is set through
 * SetAttachWndHandle. Its buttons either send a message to the main window through
 * ExtendingWindowManager or open a modal token dialog. A left press on ContentBorder starts a
 * platform move drag and raises MoveAttachWindowEvent with true, so a listener can move the
 * attached window too; the release raises it with false. Loaded records the scaled window height,
 * Closing detaches the pointer handlers, and the screen helpers scale primary-screen sizes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Input;
using Avalonia.Styling;
using Avalonia.Media;
using SharedUI.ExtensionWindow;
using SharedUI.ViewModels;
using Avalonia.Platform;
namespace SharedUI;

public partial class ExtensionFloatingWindow : Window
{ 
    //For moving window
    private Point _dragStartPoint;
    private bool _isDragging = false;
    /// <summary>
    /// Raised with the press point in window coordinates: true on press, false on release. When
    /// null, nothing is raised.
    /// </summary>
    public System.Action<double, double, bool> MoveAttachWindowEvent;

    /// <summary>
    /// While true, SetBackground returns without changing anything.
    /// </summary>
    private bool _bFullScreenOrMoveTop = false;
    private nint?  handle; 
    private double _windowHeight;
    private Extension_Action_Type _Actiontype;

    public nint _wordHwnd = IntPtr.Zero;
    /// <summary>
    /// Stays -1 until SetAttachWndHandle is called; passed unchanged to the main-window message and
    /// to the token dialog.
    /// </summary>
    private int _hWndOfAttach = -1;

    public enum Extension_Action_Type
    {
        SelectAppToDefaultShare,
        SelectAppForToken,
        SelectAppForGroup
    }

    public ExtensionFloatingWindow(string title)
    {
        this.InitializeComponent();
        this.Loaded += Window_Loaded;
        this.Closing += MainWindow_Closing;
        // Read once in the constructor; null when no platform handle is available. GetWindowHandle
        // returns this stored value.
        this.handle = this.TryGetPlatformHandle()?.Handle;
        // Replaced straight away by SetWindowTransparent two lines below.
        this.Background = Brushes.Red; 
        this.DataContext = ExtensionViewModelHelper.Instance;
        // This also makes ContentBorder visible, so later SetBackground calls return early for as
        // long as it stays visible.
        SetWindowTransparent();
        
    }
    
    public nint? GetWindowHandle()
    {
        return this.handle;
    }
    

    private void Window_Loaded(object? sender, RoutedEventArgs e)
    {
        this.ContentBorder.PointerPressed += DragAndMoveWindowEvent;
        this.ContentBorder.PointerReleased +=  Window_PointerReleased;
        // Height plus border width, in device-independent units, times the primary scaling; height
        // 40, border 2 and scale 1.5 give 63. Computed only once, so later size or scale changes
        // are not reflected.
        _windowHeight =  (this.Height +  ExtensionWindowConstant.ExtensionBorderWidth) * GetScale();
      

    }

    private void MainWindow_Closing(object? sender, WindowClosingEventArgs e)
    {
        this.ContentBorder.PointerPressed -= DragAndMoveWindowEvent;
        this.ContentBorder.PointerMoved -=  Window_PointerMoved;
        this.ContentBorder.PointerReleased -=  Window_PointerReleased;
        
    }
    
    public void SetAttachWndHandle(int attach)
    {
        _hWndOfAttach = attach;
    }
    
    public Extension_Action_Type GetActionType()
    {
        return _Actiontype;
    }
    
    private async void SelectAppToDefault_Click(object? sender, RoutedEventArgs e)
    {
        // With no handler attached, the click does nothing.
        if ( ExtendingWindowManager.Instance.SendMessageToMainWindowEvent != null)
        {
            ExtensionAndMainWindowCommunicationData data = new ExtensionAndMainWindowCommunicationData();
            data.WndHanlde = this._hWndOfAttach;
            data.Type = ExtensionAndMainWindowCommunicationData.Extension_Manage_Type.ExtensionShowShareWindowType;
            ExtendingWindowManager.Instance.SendMessageToMainWindowEvent(data);
        }
        
    }
    
    private void ManagerAppForToken_Click(object? sender, RoutedEventArgs e)
    {
        ManageShareAppToTokenWindow addTokenWindow = new ManageShareAppToTokenWindow(_hWndOfAttach);
        addTokenWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // The dialog is owned by this window but not awaited, so the handler returns at once.
        addTokenWindow.ShowDialog(this);
    }
    

    public bool IsDraggingNow()
    {
        return _isDragging;
    }

    private void DragAndMoveWindowEvent(object? sender, PointerPressedEventArgs e)
    {
        var point = e.GetCurrentPoint(this).Properties;

        // Only the left button starts a drag; _isDragging stays true until the pointer is
        // released.
        if (point.IsLeftButtonPressed)
        {
            _isDragging = true;
            _dragStartPoint = e.GetCurrentPoint(this).Position;
     
            if (MoveAttachWindowEvent != null)
            {
                MoveAttachWindowEvent(_dragStartPoint.X, _dragStartPoint.Y,true);
            }
            
            // The platform moves the window from here.
            this.BeginMoveDrag(e);
        }
    }
    
    private void Window_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (_isDragging)
        {
            var currentPoint = e.GetCurrentPoint(this).Position;
            var newPosition = new PixelPoint(
                (int)(this.Position.X + (currentPoint.X - _dragStartPoint.X)),
                (int)(this.Position.Y + (currentPoint.Y - _dragStartPoint.Y))
            );
            this.Position = newPosition;
        }
    }

    private void Window_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (MoveAttachWindowEvent != null)
        {
            // Reports the press-time point, not the release position, and fires on every release,
            // even one without a drag.
            MoveAttachWindowEvent(_dragStartPoint.X,_dragStartPoint.Y,false);
        }
        _isDragging = false;
      

    }
     
    private void Window_LostFocus(object? sender, RoutedEventArgs e)
    {
 
    }


    public void SetWindowTransparent()
    {
        // Window and border get the same fixed brush at full opacity.
        var normalColor = new SolidColorBrush(Color.FromRgb(38,57,126), 1);
        this.Background = normalColor; 
        ContentBorder.Background = normalColor; 
        ContentBorder.IsVisible = true;
    }

    public void SetFullScreenOrMoveTop(bool  bFull )
    {
        _bFullScreenOrMoveTop = bFull;
    }

    public void SetBackground(IImmutableSolidColorBrush colorBrush)
    {
        // Acts only when the flag is false and the border is hidden; it then applies the same
        // fixed colour as SetWindowTransparent.
        if (_bFullScreenOrMoveTop||this.ContentBorder.IsVisible){
            return;
        }
        var normalColor = new SolidColorBrush(Color.FromRgb(38,57,126), 1);
        this.Background = normalColor; 
        ContentBorder.Background = normalColor; 
        ContentBorder.IsVisible = true;
        
    }

    public void SetTitle(string title)
    {
        this.TitleTextBlock.Text = title;
    }

    public double GetWindowHeight()
    {
        return _windowHeight;
    }
    
    public double GetExtensionBorderWidth()
    {
        return  ExtensionWindowConstant.ExtensionBorderWidth * GetScale();
    }
    
    public double GetScale()
    {
        
        // Without a primary screen the scale falls back to 1.
        if (this.Screens.Primary != null)
        { 
            return this.Screens.Primary.Scaling;
        }else
        {
            return 1;
        }

    }
    
    public double GetWorkingAreaWidth()
    {
        if (this.Screens.Primary != null)
        {
            // The working area is in pixels, so dividing by scaling gives device-independent
            // units; 2880 at 1.5 gives 1920. Returns 0 when there is no primary screen.
            return  (this.Screens.Primary.WorkingArea.Width/GetScale());
        }
        return 0;
    }

    public double GetWorkingAreaHeight()
    {
        if (this.Screens.Primary != null)
        {
            return (this.Screens.Primary.WorkingArea.Height / GetScale());
        }
        return 0;
    }
    
    public void CleanAndClose()
    {
        // Detaches only the Loaded handler.
        this.Loaded -= Window_Loaded;
    }
    
}
