/*
 * Builds a window with minimizing turned off, puts the result of CreateTitle into the layout,
 * registers the window with WindowTracker and centers it on screen. It then attaches Loaded and
 * Closed handlers, which do nothing, and sets the group account control's title text and margin.
 * GetTotalFixedRowHeight adds up a grid's fixed pixel row heights.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Immutable;
using OBTARIO.SharedUI.MainUI;
using SharedUI.MainUI;


namespace SharedUI
{
    public partial class ExtensionShareWindow : CustomizeWindowBase
    {

        public ExtensionShareWindow()
        {
            InitializeComponent();
            _bEnableMinimize = false;
            var title = CreateTitle(false,"");
            // The title is added only when the window content is a Border whose child is a Grid;
            // with any other layout it is not shown.
            if(Content is Border bor)
            {
                if(bor.Child is Grid gh)
                    gh.Children.Add(title);
            }
            WindowTracker.AddWindow(this);
            CenterOnScreen();
            this.Loaded += Window_Loaded;
            Closed += Window_Closed;

            groupAccountControl.SetTitleTextBlock("Group Members:", new Avalonia.Thickness(8, 8, 8, 0));
        }

      

        private double GetTotalFixedRowHeight(Grid grid)
        {
            double totalHeight = 0;
            foreach (var rowDef in grid.RowDefinitions)
            {
                // Only Pixel rows count, so Star and Auto rows are skipped; for example, rows of
                // 30px, *, Auto and 40px give 70.
                if (rowDef.Height.GridUnitType != GridUnitType.Star && rowDef.Height.GridUnitType==GridUnitType.Pixel)
                {
                    totalHeight += rowDef.Height.Value;
                }
            }
            return totalHeight;
        }


        private void Window_Loaded(object? sender, RoutedEventArgs e)
        {
            
        }

        private void Window_Closed(object? sender, EventArgs e)
        {
            
        }
    }
}
