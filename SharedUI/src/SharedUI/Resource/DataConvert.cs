/*
 * Provides Avalonia binding converters: a status check for a resume control, a byte-count
 * formatter, and a multi-value converter that cuts a path down to its tail so it fits a ComboBox.
 * The path converter measures text with FormattedText through a per-instance cache and watches
 * each ComboBox it sees for width changes. On a change it drops the matching cache entries and
 * resets the DataContext so the binding runs Convert again. Dispose detaches those handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using TALRORO.Common.Util;
using SharedUI.ViewModels;

namespace SharedUI.Resource;

public class TransStatusToResumeVisibleConverter : IValueConverter
{
    /// <summary>
    /// Non-string input yields false. The comparison is exact and case-sensitive, so only "Paused"
    /// and "Error" give true.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string status)
            return false;
        
        return status == "Paused" || status == "Error";
    }
    
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

public class LengthToSize : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only long values are formatted; any other type, including int, yields null.
        if (value is long length)
        {
            // Values below 1024, including negatives, are shown as whole bytes, e.g. "512 B".
            if (length < 1024)
            {
                return $"{length} B";
            }

            double dbDesSize = length;
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            // The loop divides until the value is below 1024 or the unit reaches PB. Example: 1536
            // becomes 1.5, shown as "1.5 KB"; 1073741824 is shown as "1 GB" because "0.##" drops
            // zero decimals.
            int unitIndex = 0;
            
            // 计算合适的单位
            while (dbDesSize >= 1024 && unitIndex < units.Length - 1)
            {
                dbDesSize /= 1024;
                unitIndex++;
            }
            
            // 格式化输出，最多保留2位小数
            return $"{dbDesSize:0.##} {units[unitIndex]}";
        }
        
        return null;
    }
    
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return null;
    }

}

/// <summary>
/// Expects values[0] as the text and values[1] as the ComboBox that displays it. The cache and
/// tracking live in the instance, so every ComboBox bound through one converter instance shares
/// them.
/// </summary>
public class PathTailConverter : IMultiValueConverter, IDisposable
{
    /// <summary>
    /// 纯字符串测量缓存（与具体 ComboBox 无关）
    /// </summary>
    private readonly Dictionary<Tuple<string, Typeface, double>, double> _measureCache = new();

    /// <summary>
    /// 记录我们订阅过的 ComboBox（弱引用必要性小，简单处理即可），以及它的上次宽度
    /// </summary>
    private readonly Dictionary<ComboBox, double> _trackedComboBoxes = new();

    /// <summary>
    /// If the second value is not a ComboBox, the text is returned unshortened. Otherwise the text
    /// is returned whole when it fits, and cut to its tail when it does not.
    /// </summary>
    public object Convert(IList<object> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // 1. 参数校验与基础存在性
        if (values.Count < 2 || values[0] == null || values[1] is not ComboBox comboBox)
            return values[0]?.ToString() ?? string.Empty;

        // 2. 订阅尺寸变化（只订阅一次）
        SubscribeToSizeChanges(comboBox);

        // 3. 准备数据
        string fullText = values[0].ToString() ?? string.Empty;
        if (string.IsNullOrEmpty(fullText))
            return string.Empty;

        // 4. 计算可用宽度
        double availableWidth = CalculateAvailableWidth(comboBox);
        // A ComboBox narrower than 105 pixels, such as one not yet laid out with width 0, gets the
        // full text.
        if (availableWidth <= 0)
            return fullText;

        // 5. 获取文本属性
        var (typeface, fontSize) = GetTypefaceAndFontSize(comboBox);

        // 6. 测量
        if (MeasureTextWidth(fullText, typeface, fontSize) <= availableWidth)
            return fullText;

        // 7. 裁剪计算
        return FindOptimalTailText(fullText, typeface, fontSize, availableWidth);
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    #region 原生 Avalonia 的事件监听机制

    /// <summary>
    /// 订阅 ComboBox 的布局更新事件（比 SizeChanged 更可靠）
    /// </summary>
    private void SubscribeToSizeChanges(ComboBox comboBox)
    {
        if (!_trackedComboBoxes.ContainsKey(comboBox))
        {
            // The width stored here is the baseline that the LayoutUpdated handler compares
            // against. The key is added before subscribing, so the handler's lookup finds it while
            // it is subscribed.
            _trackedComboBoxes[comboBox] = comboBox.Bounds.Width;
            // 使用强引用即可（Converter 单例生命周期等于程序在此 Converter 渲染阶段）
            comboBox.LayoutUpdated += ComboBox_LayoutUpdated;
        }
    }

    private void ComboBox_LayoutUpdated(object? sender, EventArgs e)
    {
        if (sender is not ComboBox comboBox)
            return;

        var currentWidth = comboBox.Bounds.Width;
        // Changes of one pixel or less are ignored, so routine layout passes do not trigger a
        // recomputation.
        if (Math.Abs(_trackedComboBoxes[comboBox] - currentWidth) > 1)
        {
            _trackedComboBoxes[comboBox] = currentWidth;

            // 尺寸变化才清理与当前 fontSize + typeface 相关的缓存条目
            InvalidateCacheForComboBox(comboBox);

            // 触发重算：重新赋 DataContext 对象（ViewModel 本身）
            if (comboBox.DataContext is BrowseFilesViewModel vm)
            {
                // Only a BrowseFilesViewModel context is reset; with any other context, the text
                // is not recomputed on resize.
                comboBox.DataContext = null;          // 断绑
                comboBox.DataContext = vm;            // 重新绑定触发 IMultiValueConverter.Convert
            }
        }
    }

    /// <summary>
    /// 清理缓存中，此 ComboBox 当前 (typeface, fontSize) 下的测量结果
    /// </summary>
    private void InvalidateCacheForComboBox(ComboBox comboBox)
    {
        var (typeface, fontSize) = GetTypefaceAndFontSize(comboBox);
        // Entries for other fonts are kept, and sizes within 0.1 of each other count as the same.
        var keysToRemove = _measureCache.Keys
            .Where(k => k.Item2.Equals(typeface) && Math.Abs(k.Item3 - fontSize) < 0.1)
            .ToList();
        foreach (var key in keysToRemove)
            _measureCache.Remove(key);
    }

    #endregion
    
    #region 私有辅助方法

    // 计算可用宽度：ComboBox 宽度 – 边距/padding（100 + 5）
    private double CalculateAvailableWidth(Control control)
    {
        // Example: a 300-pixel ComboBox leaves 195 pixels for text.
        const double padding = 100 + 5;       // 内容区水平差估算
        return Math.Max(control.Bounds.Width - padding, 0);
    }

    private (Typeface typeface, double fontSize) GetTypefaceAndFontSize(ComboBox comboBox)
    {
        try
        {
            if (comboBox.ItemTemplate != null)
            {
                // Build creates a new control on every call, and only a TextBlock root supplies
                // font settings. Any failure falls back to the ComboBox's own font, with size 12
                // when its FontSize is not positive.
                if (comboBox.ItemTemplate.Build(comboBox) is TextBlock textBlock)
                {
                    return (new Typeface(
                        textBlock.FontFamily,
                        textBlock.FontStyle,
                        textBlock.FontWeight,
                        textBlock.FontStretch), textBlock.FontSize);
                }
            }
        }
        catch { /* 忽略模板具体化异常 */ }

        // 回落到控件主体属性
        return (new Typeface(
                comboBox.FontFamily,
                comboBox.FontStyle,
                comboBox.FontWeight,
                comboBox.FontStretch),
            comboBox.FontSize > 0 ? comboBox.FontSize : 12);
    }

    private double MeasureTextWidth(string text, Typeface typeface, double fontSize)
    {
        var key = Tuple.Create(text, typeface, fontSize);
        if (_measureCache.TryGetValue(key, out var width))
            return width;

        var formattedText = new FormattedText(
            text,
            CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            typeface,
            fontSize,
            Brushes.Black);

        // Trailing whitespace counts toward the width.
        width = formattedText.WidthIncludingTrailingWhitespace;

        // 简单限流 cache 大小，避免极端增长
        if (_measureCache.Count > 1000)
        {
            // Past 1000 entries the whole cache is dropped rather than trimmed, so later
            // measurements start from empty.
            _measureCache.Clear();
        }

        _measureCache[key] = width;
        return width;
    }

    /// <summary>
    /// Runs a binary search on how many trailing characters follow the ellipsis and keeps the
    /// longest candidate whose measured width fits, assuming width grows with length. Example: for
    /// 10 characters it tries the last 5, then 8 or 2, and so on. If not even one character fits,
    /// only "…" is returned.
    /// </summary>
    private string FindOptimalTailText(string fullText, Typeface typeface, double fontSize, double maxWidth)
    {
        // This method is reached only when the full text was already too wide.
        if (fullText.Length <= 1)
            return "…";

        // 初始化二分查找范围：[1, fullText.Length]
        int low = 1, high = fullText.Length;
        string bestText = "…";
        while (low <= high)
        {
            int mid = (low + high) / 2;
            int startIndex = Math.Max(0, fullText.Length - mid);
            string candidate = fullText.Substring(startIndex);
            string displayText = "…" + candidate;

            double textWidth = MeasureTextWidth(displayText, typeface, fontSize);

            if (textWidth <= maxWidth)
            {
                bestText = displayText;
                low = mid + 1; // 尝试更长
            }
            else
            {
                high = mid - 1; // 尝试更短
            }
        }
        
        return bestText;
    }

    #endregion
    
    public void Dispose()
    {
        // Unsubscribes every tracked ComboBox so they stop calling into this converter, then
        // empties both dictionaries.
        foreach (var cb in _trackedComboBoxes.Keys)
            cb.LayoutUpdated -= ComboBox_LayoutUpdated;
        _trackedComboBoxes.Clear();
        _measureCache.Clear();
    }
}
