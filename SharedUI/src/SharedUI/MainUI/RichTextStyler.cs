/*
 * Turns a string containing inline <span style="..."> markup into styled runs on an Avalonia
 * TextBlock. ApplySpans clears the block and passes its inline collection to ProcessSpans.
 * ProcessSpans walks the regex matches in order, adding unstyled runs for the text between matches
 * and one run per span. ApplyStyles then maps a small set of CSS-like declarations onto each
 * span's run, and exceptions in either step are logged rather than thrown.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using System;
using System.Text.RegularExpressions;
using TALRORO.Common.Util;

namespace SharedUI.MainUI;

public class RichTextStyler
{
    // 正则表达式匹配 <span ...> 标签
    public static void ApplySpans(TextBlock textBlock, string textWithSpans)
    {
        textBlock.Inlines.Clear();
        ProcessSpans(textBlock.Inlines, textWithSpans);
    }

    private static void ProcessSpans(InlineCollection inlines, string textWithSpans)
    {
        try
        {
            // The style attribute is optional, but it must be double-quoted and follow exactly one
            // space. The lazy content group stops at the first closing tag, and without
            // RegexOptions.Singleline, content that spans a newline does not match. Markup that
            // fails the pattern stays in the output as literal text.
            string pattern = @"<span(?: style=""([^""]*)"")?>(.*?)</span>";
            var matches = Regex.Matches(textWithSpans, pattern, RegexOptions.IgnoreCase);

            // End of the last consumed match; everything before it has already been added.
            // Example: "a<span style=\"color:red\">b</span>c" yields the runs "a", a red "b", then
            // "c".
            int index = 0;
            foreach (Match match in matches)
            {
                // 添加标签前的普通文本
                if (match.Index > index)
                {
                    inlines.Add(new Run(textWithSpans.Substring(index, match.Index - index)));
                }

                string stylePart = match.Groups[1].Value; // 获取样式部分
                string contentPart = match.Groups[2].Value; // 获取文本内容

                var run = new Run(contentPart);
                ApplyStyles(run, stylePart);
                inlines.Add(run);

                index = match.Index + match.Length;
            }

            // 添加剩余的普通文本
            if (index < textWithSpans.Length)
            {
                inlines.Add(new Run(textWithSpans.Substring(index)));
            }
        }
        catch (Exception e)
        {
            LogUtil.LogError(e);
        }
    }

    private static void ApplyStyles(Run run, string styleString)
    {
        if (string.IsNullOrEmpty(styleString))
            return;

        try
        {
            // Declarations are split on ';' and then on ':', so a value that contains a colon
            // yields three parts and the whole declaration is skipped. Keys and values are
            // lowercased before matching.
            var styles = styleString.Split(';', StringSplitOptions.RemoveEmptyEntries);
            foreach (var style in styles)
            {
                var keyValue = style.Trim().Split(':', StringSplitOptions.RemoveEmptyEntries);
                if (keyValue.Length == 2)
                {
                    var key = keyValue[0].Trim().ToLower();
                    var value = keyValue[1].Trim().ToLower();

                    // Unknown keys and unrecognised values, such as font-weight 600, are ignored,
                    // and the run keeps its inherited style.
                    switch (key)
                    {
                        case "font-weight":
                            if (value == "bold")
                                run.FontWeight = FontWeight.Bold;
                            else if (value == "normal")
                                run.FontWeight = FontWeight.Normal;
                            break;

                        case "font-style":
                            if (value == "italic")
                                run.FontStyle = FontStyle.Italic;
                            break;

                        case "text-decoration":
                            if (value == "underline")
                                run.TextDecorations = TextDecorations.Underline;
                            break;

                        case "color":
                            try
                            {
                                // An unparsable colour skips only this declaration. Any other
                                // exception type reaches the outer catch, which stops the
                                // remaining declarations.
                                run.Foreground = new SolidColorBrush(Color.Parse(value));
                            }
                            catch (FormatException)
                            {
                            }

                            break;

                        case "background-color":
                            try
                            {
                                run.Background = new SolidColorBrush(Color.Parse(value));
                            }
                            catch (FormatException)
                            {
                            }

                            break;

                        case "font-family":
                            run.FontFamily = new FontFamily(value);
                            break;

                        case "font-size":
                            // A value with a unit, such as "14px", fails to parse and is ignored.
                            if (double.TryParse(value, out var fontSize))
                                run.FontSize = fontSize;
                            break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            LogUtil.LogError(e);
        }
    }
}
