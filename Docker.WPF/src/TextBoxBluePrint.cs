/*
 * Adds an attached Text property that draws placeholder text over a control through an adorner.
 * Setting it runs OnTextChanged, which puts one BluePrintAdorner per control on the adorner layer
 * or updates the text of the existing one. The adorner shows only while ShouldBlueprintBeEnabled
 * holds, and that check runs again whenever the control's visibility, TextBox text or PasswordBox
 * password changes.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Docker.WPF
{
    public class TextBoxBluePrint : DependencyObject
    {
        /// <summary>
        /// Every change of this value on a control goes to OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
            "Text", typeof(string), typeof(TextBoxBluePrint),
            new PropertyMetadata(default(string), OnTextChanged));

        public static void SetText(Control txtBox, string value)
        {
            txtBox.SetValue(TextProperty, value);
        }

        public static string GetText(Control txtBox)
        {
            return txtBox.GetValue(TextProperty) as string;
        }

        /// <summary>
        /// Both setters skip unchanged values and otherwise invalidate, so OnRender runs again.
        /// </summary>
        class BluePrintAdorner : Adorner
        {
            private readonly Control _ctl;
            private string _text;
            private bool _enabled;

            public BluePrintAdorner(Control adornedElement) : base(adornedElement)
            {
                _ctl = adornedElement;
            }

            public string Text
            {
                get => _text;
                set
                {
                    if (_text == value)
                    {
                        return;
                    }

                    _text = value;
                    InvalidateVisual();
                }
            }

            public bool Enabled
            {
                get => _enabled;
                set
                {
                    if (_enabled == value)
                    {
                        return;
                    }

                    _enabled = value;
                    InvalidateVisual();
                }
            }

            /// <summary>
            /// Draws nothing while disabled; otherwise draws the text at 70% opacity, inset 4 units
            /// from the top-left, in the control's first typeface, font size and foreground, with
            /// null drawn as empty.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {
                if (Enabled)
                {
                    drawingContext.PushOpacity(0.7);
                    drawingContext.DrawText(
                        new FormattedText(Text ?? string.Empty, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, _ctl.FontFamily.GetTypefaces().First(), _ctl.FontSize, _ctl.Foreground), new Point(4, 4));
                }
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control ctl = d as Control;
            var layer = AdornerLayer.GetAdornerLayer(ctl);
            // Before loading there may be no adorner layer, so the call is repeated on Loaded;
            // that handler stays attached and runs again on every later Loaded event.
            if (layer == null)
            {
                ctl.Loaded += (s, a) => OnTextChanged(d, e);
                return;
            }

            BluePrintAdorner adorner = layer.GetAdorners(ctl)?.OfType<BluePrintAdorner>().FirstOrDefault();
            // Handlers are attached only when the adorner is created, so a control gets one set of
            // them, each closing over this adorner.
            if (adorner == null)
            {
                adorner = new BluePrintAdorner(ctl) {Text = GetText(ctl)};
                layer.Add(adorner);

                adorner.Enabled = ShouldBlueprintBeEnabled(ctl);
                // Password is not a dependency property, so its changes are followed through the
                // PasswordChanged event instead.
                if (ctl is PasswordBox passBox)
                {
                    passBox.PasswordChanged += (s, a) => adorner.Enabled = ShouldBlueprintBeEnabled(ctl);
                }
                
                DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(Control)).AddValueChanged(ctl,
                    (s, args) => adorner.Enabled = ShouldBlueprintBeEnabled(ctl));
                
                DependencyPropertyDescriptor.FromProperty(TextBox.TextProperty, typeof(TextBox)).AddValueChanged(ctl,
                    (s, args) => adorner.Enabled = ShouldBlueprintBeEnabled(ctl));
            }
            else
            {
                adorner.Text = GetText(ctl);
            }
        }

        /// <summary>
        /// A visible TextBox holding "a" returns false; any other control needs only to be visible.
        /// </summary>
        private static bool ShouldBlueprintBeEnabled(Control ctl)
        {
            if (ctl is TextBox textBox)
            {
                return textBox.Text.Length == 0 && ctl.Visibility == Visibility.Visible;
            }
            
            if (ctl is PasswordBox passBox)
            {
                return passBox.Password.Length == 0 && ctl.Visibility == Visibility.Visible;
            }

            return ctl.Visibility == Visibility.Visible;
        }
    }
}
