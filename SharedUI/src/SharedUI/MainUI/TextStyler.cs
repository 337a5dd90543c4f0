/*
 * Styles a TextBlock from space-separated words, each of which may be wrapped in one tag: <Bold>,
 * <Italic>, <Underline>, <Fontsize=N> or <Foreground=colour>. Each word becomes its own Run
 * followed by a separate space Run. The runs are built in a temporary TextBlock and then moved
 * onto the target.
 */
using System.Collections.Generic;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace SharedUI.MainUI;

public class TextStyler
{
    public static void ApplyTextStyle(TextBlock textBlock, string inputText)
    {
        var shadowTextBlock = new TextBlock();
        
        // Because the split is on single spaces, a tag works only when all the tagged text is one
        // word: "<Bold>a b</Bold>" gives two unstyled runs that show the raw tags. Consecutive
        // spaces produce empty words, and tag names are matched case-sensitively.
        string[] lines = inputText.Split(' ');

        foreach (var line in lines)
        {
            Run run = new Run(line);

            if (line.StartsWith("<Bold>") && line.EndsWith("</Bold>"))
            {
                var forwardTag = "<Bold>";
                var endingTag = "</Bold>";

                run.FontWeight = FontWeight.Bold;
                // Strips both tags. Example: "<Bold>Hi</Bold>" has length 15, so Substring(6, 2)
                // gives "Hi".
                run.Text       = line.Substring(forwardTag.Length, line.Length - forwardTag.Length - endingTag.Length);
            }
            else if (line.StartsWith("<Italic>") && line.EndsWith("</Italic>"))
            {
                var forwardTag = "<Italic>";
                var endingTag = "</Italic>";

                run.FontStyle = FontStyle.Italic;
                run.Text      = line.Substring(forwardTag.Length, line.Length - forwardTag.Length - endingTag.Length);
            }
            else if (line.StartsWith("<Underline>") && line.EndsWith("</Underline>"))
            {
                var forwardTag = "<Underline>";
                var endingTag = "</Underline>";

                run.TextDecorations = TextDecorations.Underline;
                run.Text            = line.Substring(forwardTag.Length, line.Length - forwardTag.Length - endingTag.Length);
            }
            else if (line.StartsWith("<Fontsize=") && line.EndsWith("</Fontsize>"))
            {
                // The prefix fixes '=' at index 9, so the size starts at index 10. Example:
                // "<Fontsize=20>Hi</Fontsize>" has '>' at 12, the size is "20", and the text is
                // Substring(13, 26 - 12 - 11 - 1) = "Hi".
                int              fontSizeMarkerStartIndex = line.IndexOf('=') + 1;
                int              fontSizeMarkerEndIndex   = line.IndexOf(">");

                if (fontSizeMarkerStartIndex > 0 && fontSizeMarkerEndIndex > fontSizeMarkerStartIndex)
                {
                    string fontSizeStr = line.Substring(fontSizeMarkerStartIndex, fontSizeMarkerEndIndex - fontSizeMarkerStartIndex);
                    if (double.TryParse(fontSizeStr, out double fontSize))
                    {
                        run.FontSize   = fontSize;
                    }
                }

                // The tags are stripped even when the size does not parse, and the run then keeps
                // its default size.
                run.Text = line.Substring(line.IndexOf('>') + 1,
                                          line.Length - line.IndexOf('>') - "</fontsize>".Length - 1);
            }
            else if (line.StartsWith("<Foreground=") && line.EndsWith("</Foreground>"))
            {
                int colorMarkerStartIndex = line.IndexOf('=') + 1;
                int colorMarkerEndIndex = line.IndexOf('>');

                if (colorMarkerStartIndex > 0 && colorMarkerEndIndex > colorMarkerStartIndex)
                {
                    string colorCode = line.Substring(colorMarkerStartIndex, colorMarkerEndIndex - colorMarkerStartIndex);
                    try
                    {
                        run.Foreground = new SolidColorBrush(Color.Parse(colorCode));
                    }
                    catch
                    {
                        run.Foreground = Brushes.Black; // 如果颜色无效，使用默认的黑色
                    }

                    string colorMarkerEnd = "</Foreground>";
                    // Example: "<Foreground=#FF0000>x</Foreground>" has '>' at 19, so the colour
                    // is "#FF0000" and the text is Substring(20, 34 - 19 - 1 - 13) = "x".
                    run.Text = line.Substring(colorMarkerEndIndex + 1,
                                              line.Length - colorMarkerEndIndex - 1 - colorMarkerEnd.Length);
                }
                else
                {
                    run.Foreground = Brushes.Black; // 如果颜色无效，使用默认的黑色
                    run.Text = line;
                }
            }
            else
            {
                // 常规行，没有特定的样式
                run.Text = line;
            }

            shadowTextBlock.Inlines.Add(run);
            // A space run follows every word, including the last, so the result always ends with a
            // space.
            shadowTextBlock.Inlines.Add(new Run(" "));
        }
        
        // The runs are copied into a list before the temporary collection is cleared, so clearing
        // it does not lose them before they go to textBlock.
        var inlines = new List<Inline>(shadowTextBlock.Inlines);
        shadowTextBlock.Inlines.Clear();
        textBlock.Inlines.Clear();
        textBlock.Inlines.AddRange(inlines);
    }
}
