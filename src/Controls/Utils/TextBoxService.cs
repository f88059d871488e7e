/*
 * Attached boolean properties that restrict what can be typed into a TextBox. Setting one to true
 * hooks a PreviewTextInput handler; when any character of the composed text falls outside the
 * allowed set, the handler marks the input handled, which drops it. Setting it to false removes
 * that handler. Only the numeric filter also hooks PreviewKeyDown to block the space key, because
 * WPF does not route a typed space through PreviewTextInput. Pasted text and values set from code
 * are not checked by these handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public static class TextBoxService
    {
        /// <summary>
        /// Default false, so nothing is attached until a TextBox sets it true; the callback runs
        /// only when the value actually changes, which keeps a handler from being added twice.
        /// </summary>
        public static readonly DependencyProperty IsNumericOnlyProperty =
            DependencyProperty.RegisterAttached("IsNumericOnly", typeof(bool), typeof(TextBoxService),
                                                new UIPropertyMetadata(false, OnIsNumericOnlyChanged));

        public static bool GetIsNumericOnly(DependencyObject d)
        {
            return (bool)d.GetValue(IsNumericOnlyProperty);
        }

        public static void SetIsNumericOnly(DependencyObject d, bool value)
        {
            d.SetValue(IsNumericOnlyProperty, value);
        }

        /// <summary>
        /// Casts the target to TextBox, so setting this on any other element type throws
        /// InvalidCastException.
        /// </summary>
        private static void OnIsNumericOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            TextBox textBox = (TextBox)d;
            if (newValue)
            {
                // Handlers are static methods, so the same delegate is added and later removed for
                // every box, and no reference to the TextBox is kept here.
                textBox.PreviewTextInput += BlockNonDigitCharacters;
                textBox.PreviewKeyDown += ReviewKeyDown;
            }
            else
            {
                textBox.PreviewTextInput -= BlockNonDigitCharacters;
                textBox.PreviewKeyDown -= ReviewKeyDown;
            }
        }

        /// <summary>
        /// Rejects the whole composition if any character is not a digit: for "12a" the 'a' sets
        /// Handled and none of the three characters is inserted. char.IsDigit accepts any Unicode
        /// decimal digit, not only 0 to 9.
        /// </summary>
        private static void BlockNonDigitCharacters(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            string text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!char.IsDigit(c))
                {
                    e.Handled = true;
                }
            }
            return;
        }

        /// <summary>
        /// Blocks only the space key; Backspace, Delete and other editing keys are left alone.
        /// </summary>
        private static void ReviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space)
                e.Handled = true;
        }

        public static readonly DependencyProperty IsAlphaOnlyProperty =
            DependencyProperty.RegisterAttached("IsAlphaOnly", typeof(bool), typeof(TextBoxService),
                                                new UIPropertyMetadata(false, OnIsAlphaOnlyChanged));

        public static bool GetIsAlphaOnly(DependencyObject d)
        {
            return (bool)d.GetValue(IsAlphaOnlyProperty);
        }

        public static void SetIsAlphaOnly(DependencyObject d, bool value)
        {
            d.SetValue(IsAlphaOnlyProperty, value);
        }

        /// <summary>
        /// Same pattern as the numeric case but with no key-down hook, so spaces are not blocked in
        /// alpha-only boxes.
        /// </summary>
        private static void OnIsAlphaOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            TextBox textBox = (TextBox)d;
            if (newValue)
            {
                textBox.PreviewTextInput += BlockNonAlphaCharacters;
            }
            else
            {
                textBox.PreviewTextInput -= BlockNonAlphaCharacters;
            }
        }

        /// <summary>
        /// char.IsLetter accepts letters from any script, so accented and non-Latin letters pass
        /// while digits and punctuation are rejected.
        /// </summary>
        private static void BlockNonAlphaCharacters(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            string text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!char.IsLetter(c))
                {
                    e.Handled = true;
                }
            }
            return;
        }

        public static readonly DependencyProperty IsTelephoneProperty =
            DependencyProperty.RegisterAttached("IsTelephone", typeof(bool), typeof(TextBoxService),
                                                new UIPropertyMetadata(false, OnIsTelephoneChanged));

        public static bool GetIsTelephone(DependencyObject d)
        {
            return (bool)d.GetValue(IsTelephoneProperty);
        }

        public static void SetIsTelephone(DependencyObject d, bool value)
        {
            d.SetValue(IsTelephoneProperty, value);
        }

        private static void OnIsTelephoneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            TextBox textBox = (TextBox)d;
            if (newValue)
            {
                textBox.PreviewTextInput += BlockNonTelephoneCharacters;
            }
            else
            {
                textBox.PreviewTextInput -= BlockNonTelephoneCharacters;
            }
        }

        /// <summary>
        /// Allows digits, hyphen and parentheses; for example "(12)-34" passes, but "+1" is
        /// rejected because of the '+'.
        /// </summary>
        private static void BlockNonTelephoneCharacters(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            string text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // CompareTo returns 0 only for an equal character, so each clause exempts one
                // allowed symbol.
                if (!char.IsDigit(c) && c.CompareTo('-') != 0 && c.CompareTo('(') != 0 && c.CompareTo(')') != 0)
                {
                    e.Handled = true;
                }
            }
            return;
        }

        public static readonly DependencyProperty IsCreditCardProperty =
            DependencyProperty.RegisterAttached("IsCreditCard", typeof(bool), typeof(TextBoxService),
                                                new UIPropertyMetadata(false, OnIsCreditCardChanged));

        public static bool GetIsCreditCard(DependencyObject d)
        {
            return (bool)d.GetValue(IsCreditCardProperty);
        }

        public static void SetIsCreditCard(DependencyObject d, bool value)
        {
            d.SetValue(IsCreditCardProperty, value);
        }

        private static void OnIsCreditCardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            TextBox textBox = (TextBox)d;
            if (newValue)
            {
                textBox.PreviewTextInput += BlockNonCreditCardCharacters;
            }
            else
            {
                textBox.PreviewTextInput -= BlockNonCreditCardCharacters;
            }
        }

        /// <summary>
        /// Allows digits and hyphens only; for example "1234-5678" passes while "1234/5678" is
        /// rejected because of the slash.
        /// </summary>
        private static void BlockNonCreditCardCharacters(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            string text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!char.IsDigit(c) && c.CompareTo('-') != 0)
                {
                    e.Handled = true;
                }
            }
            return;
        }

        public static readonly DependencyProperty IsLetterNumberDashOnlyProperty =
            DependencyProperty.RegisterAttached("IsLetterNumberDashOnly", typeof(bool), typeof(TextBoxService),
                                                new UIPropertyMetadata(false, OnIsLetterNumberDashOnlyChanged));

        public static bool GetIsLetterNumberDashOnly(DependencyObject d)
        {
            return (bool)d.GetValue(IsLetterNumberDashOnlyProperty);
        }

        public static void SetIsLetterNumberDashOnly(DependencyObject d, bool value)
        {
            d.SetValue(IsLetterNumberDashOnlyProperty, value);
        }

        private static void OnIsLetterNumberDashOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            TextBox textBox = (TextBox)d;
            if (newValue)
            {
                textBox.PreviewTextInput += BlockNonLetterNumberDashOnlyCharacters;
            }
            else
            {
                textBox.PreviewTextInput -= BlockNonLetterNumberDashOnlyCharacters;
            }
        }

        /// <summary>
        /// Allows letters or digits from any script plus '-'; "ab-1" passes, but in "ab_1" the
        /// underscore rejects the whole input.
        /// </summary>
        private static void BlockNonLetterNumberDashOnlyCharacters(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            string text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!char.IsLetterOrDigit(c) && c.CompareTo('-') != 0)
                {
                    e.Handled = true;
                }
            }
            return;
        }

        public static readonly DependencyProperty IsLetterNumberDashUnderscoreOnlyProperty =
            DependencyProperty.RegisterAttached("IsLetterNumberUnderscoreDashOnly", typeof(bool), typeof(TextBoxService),
                                                new UIPropertyMetadata(false, OnIsLetterNumberDashUnderscoreOnlyChanged));

        public static bool GetIsLetterNumberDashUnderscoreOnly(DependencyObject d)
        {
            return (bool)d.GetValue(IsLetterNumberDashUnderscoreOnlyProperty);
        }

        public static void SetIsLetterNumberDashUnderscoreOnly(DependencyObject d, bool value)
        {
            d.SetValue(IsLetterNumberDashUnderscoreOnlyProperty, value);
        }

        private static void OnIsLetterNumberDashUnderscoreOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            TextBox textBox = (TextBox)d;
            if (newValue)
            {
                textBox.PreviewTextInput += BlockNonLetterNumberDashUnderscoreOnlyCharacters;
            }
            else
            {
                textBox.PreviewTextInput -= BlockNonLetterNumberDashUnderscoreOnlyCharacters;
            }
        }

        /// <summary>
        /// Same rule as the letter-number-dash filter, with '_' also allowed, so "ab_1" passes
        /// here.
        /// </summary>
        private static void BlockNonLetterNumberDashUnderscoreOnlyCharacters(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            string text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!char.IsLetterOrDigit(c) && c.CompareTo('-') != 0 && c.CompareTo('_') != 0)
                {
                    e.Handled = true;
                }
            }
            return;
        }

    }
}
