/*
 * Builds WPF consent labels in which chosen phrases of a fixed sentence become clickable links.
 * Each public method supplies a sentence and a map from phrase to address. CreateFormattedText
 * walks the sentence, emitting plain runs for the text between phrases and an underlined grey
 * TextBlock for each phrase. Clicking one of those TextBlocks starts its address through
 * Process.Start. The result comes back wrapped in a StackPanel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Shared.Utilities
{
    public class UserAgreementUtility
    {
        /// <summary>
        /// price and period are inserted into the sentence as given, with no formatting.
        /// </summary>
        public static FrameworkElement CreateSubscriptionsControl(string price, string period)
        {
            string mainText = $"Я принимаю условия подписки на GALDEVEX Cleaner, указанные в настоящем соглашении, " +
                             $"а также подтверждаю свое согласие на хранение и обработку моих персональных данных. " +
                             $"Стоимость {price} будет списываться раз в {period}.";

            var links = new Dictionary<string, string>
            {
                ["соглашении"] = "https://docs.example/subscription-agreement",
                ["хранение и обработку моих персональных данных"] = "https://legal.example/privacy-policy"
            };

            return CreateFormattedText(mainText, links);
        }

        public static FrameworkElement CreateUserAgreementControl()
        {
            string mainText = "Я принимаю \"Пользовательские соглашения\"";

            var links = new Dictionary<string, string>
            {
                ["Пользовательские соглашения"] = "https://docs.example/user-agreement"
            };

            return CreateFormattedText(mainText, links);
        }

        /// <summary>
        /// Phrases are searched in the map's enumeration order, and only in the text after the
        /// previous match. A phrase that occurs earlier than the previous one, or not at all, stays
        /// plain text, and only the first occurrence of each phrase becomes a link.
        /// </summary>
        private static FrameworkElement CreateFormattedText(string mainText, Dictionary<string, string> links)
        {
            var linkColor = new SolidColorBrush(Color.FromRgb(128, 128, 128));
            var textBlock = new TextBlock()
            {
                TextWrapping = System.Windows.TextWrapping.Wrap,
                FontSize = 10,
                FontFamily = new FontFamily("SF UI Display"),
                FontWeight = System.Windows.FontWeights.Medium,
                Foreground = Brushes.White
            };

            string remainingText = mainText;

            foreach (var link in links)
            {
                int linkIndex = remainingText.IndexOf(link.Key);
                if (linkIndex >= 0)
                {
                    // Avoids adding an empty Run when the phrase starts the remaining text.
                    if (linkIndex > 0)
                    {
                        textBlock.Inlines.Add(new Run(remainingText.Substring(0, linkIndex)));
                    }

                    var linkRun = new Run(link.Key);
                    linkRun.Foreground = linkColor;

                    // The hosted TextBlock gives the link its own hand cursor, underline and click
                    // handler inside the wrapped text.
                    var inlineContainer = new InlineUIContainer();
                    var linkTextBlock = new TextBlock()
                    {
                        Text = link.Key,
                        Foreground = linkColor,
                        Cursor = Cursors.Hand,
                        TextDecorations = System.Windows.TextDecorations.Underline
                    };
                    linkTextBlock.MouseLeftButtonDown += (s, e) =>
                    {
                        try
                        {
                            // If starting the address fails, the exception is swallowed and the
                            // click does nothing; Handled is set only after a successful start.
                            System.Diagnostics.Process.Start(link.Value);
                            e.Handled = true;
                        }
                        catch { }
                    };
                    inlineContainer.Child = linkTextBlock;
                    textBlock.Inlines.Add(inlineContainer);

                    // Drops everything through the end of the phrase. If the phrase ends at
                    // character 30, the next search begins at character 30.
                    remainingText = remainingText.Substring(linkIndex + link.Key.Length);
                }
            }

            // Whatever follows the last matched phrase is added as a final plain run; if no phrase
            // matched, that is the whole sentence.
            if (!string.IsNullOrEmpty(remainingText))
            {
                textBlock.Inlines.Add(new Run(remainingText));
            }

            return new StackPanel() { Children = { textBlock } };
        }
    }
}
