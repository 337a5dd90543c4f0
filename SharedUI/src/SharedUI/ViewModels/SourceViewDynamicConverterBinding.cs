/*
 * Decides a bool for a source-view button from three bound values and a status table keyed by
 * window token. The converter passes a bool, a window handle and a button name to
 * SourceViewDynamicConverterManager.GetConverter. That manager's static dictionary is shared by
 * every converter and is maintained through RegisterConverter, UpdateConverter and
 * UnRegisterConverter.
 */
using Avalonia.Data.Converters;
using Avalonia;
using TALRORO.Common.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace SharedUI.ViewModels;

public class SourceViewDynamicConverterBinding : IMultiValueConverter
{
    public string WindowToken { get; set; }

    public SourceViewDynamicConverterBinding()
    {

    }

    /// <summary>
    /// Expects values in the order bool, int handle, string button name. If any value is unset, the
    /// call with handle -1 yields false; a different count of values returns false directly.
    /// </summary>
    public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Count == 3)
        {
            if (values[0] == AvaloniaProperty.UnsetValue || values[1] == AvaloniaProperty.UnsetValue || values[2] == AvaloniaProperty.UnsetValue)
            {
                return SourceViewDynamicConverterManager.GetConverter(WindowToken, -1, "", false);
            }

            if (values[0] != AvaloniaProperty.UnsetValue && values[1] != AvaloniaProperty.UnsetValue && values[2] != AvaloniaProperty.UnsetValue)
            {
                var hwnd = (int)values[1];
                return SourceViewDynamicConverterManager.GetConverter(WindowToken, hwnd, (string)values[2], (bool)values[0]);
            }
        }

        return false;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    
}

public class SourceViewDynamicConverterManager
{
    private static ConcurrentDictionary<string, SourceViewUIStatus> SourceViewUIStatusDict = new ConcurrentDictionary<string, SourceViewUIStatus>();

    public static void RegisterConverter(string windowToken, SourceViewUIStatus dataItem)
    {
        // The first registration for a token wins, and a later one is ignored until
        // UnRegisterConverter removes the entry.
        if (!SourceViewUIStatusDict.ContainsKey(windowToken))
        {
            SourceViewUIStatusDict.TryAdd(windowToken, dataItem);
        }
    }

    public static void UnRegisterConverter(string windowToken)
    {
        SourceViewUIStatus dataItem;
        SourceViewUIStatusDict.TryRemove(windowToken, out dataItem);
    }

    public static void UpdateConverter(string windowToken, SourceViewUIStatus updateItem)
    {
        SourceViewUIStatus oldDataItem;
        // Only replaces an existing entry, so an unknown token is not added. TryUpdate fails if
        // another thread changed the entry after it was read.
        if (SourceViewUIStatusDict.TryGetValue(windowToken, out oldDataItem))
        {
            SourceViewUIStatusDict.TryUpdate(windowToken, updateItem, oldDataItem);
        }
    }

    /// <summary>
    /// Tokens "0" and "1" and all other tokens each have fixed rules for ZoomInButton and
    /// RestoreButton, and the first two also for ShareIconButton, matched by substring. Any other
    /// button returns bValue only when the token's registered status has the same Hwnd, otherwise
    /// false. For example, token "2", button "CloseButton", hwnd 5, stored Hwnd 5 and bValue true
    /// gives true.
    /// </summary>
    public static bool GetConverter(string windowToken, int hwnd, string buttonName, bool bValue)
    {
        try
        {
            if (hwnd == -1 || string.IsNullOrEmpty(windowToken))
            {
                return false;
            }
            if (windowToken.CompareTo("0") == 0) //screen
            {
                if (buttonName.Contains("ZoomInButton"))
                {
                    return true;
                }
                else if (buttonName.Contains("RestoreButton") || buttonName.Contains("ShareIconButton"))
                {
                    return bValue;
                }
            }
            else if (windowToken.CompareTo("1") == 0) //wnds
            {
                if (buttonName.Contains("ZoomInButton") || buttonName.Contains("ShareIconButton"))
                {
                    return false;
                }
                else if (buttonName.Contains("RestoreButton"))
                {
                    return bValue;
                }
            }
            else  //files
            {
                if (buttonName.Contains("ZoomInButton"))
                {
                    return false;
                }
                else if (buttonName.Contains("RestoreButton"))
                {
                    return bValue;
                }
            }
            SourceViewUIStatus dataItem;
            if (SourceViewUIStatusDict.TryGetValue(windowToken, out dataItem))
            {
                if (dataItem.Hwnd == hwnd)
                {
                    return bValue;
                }
            }
        }
        catch (Exception ex)
        {
            // Errors such as a null buttonName are logged, and the method then returns false.
            LogUtil.LogError(ex);
        }
        return false;
    }
}
