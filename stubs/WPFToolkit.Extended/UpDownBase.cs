// A small stand-in for the Extended WPF Toolkit's numeric up-down base, with only the members
// ChargeMaster calls. A text box takes a typed value and two buttons step it by Increment. An
// unset (null) Minimum or Maximum leaves that side open. Value is kept inside Minimum..Maximum
// when it is set, typed or stepped, and when either bound changes.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Typed text is taken by CommitText when Enter is pressed or focus leaves, and the arrow
    /// buttons commit the text first and then call the subclass's Step; each new Value passes the
    /// coerce callback, which clamps it, and the change callback then rewrites the box and raises
    /// ValueChanged.
    /// </summary>
    public abstract class UpDownBase<T> : UserControl where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(UpDownBase<T>),
            new PropertyMetadata(null, OnValueChanged, OnCoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, OnRangeChanged));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata((T)Convert.ChangeType(1, typeof(T), CultureInfo.InvariantCulture)));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(UpDownBase<T>), new PropertyMetadata("", OnFormatStringChanged));

        private readonly TextBox textBox;

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        protected UpDownBase()
        {
            textBox = new TextBox();
            textBox.VerticalContentAlignment = VerticalAlignment.Center;
            textBox.LostFocus += TextBox_LostFocus;
            textBox.KeyDown += TextBox_KeyDown;
            Grid.SetRowSpan(textBox, 2);

            RepeatButton up = CreateButton("M0,4 L4,0 L8,4 Z", true);
            RepeatButton down = CreateButton("M0,0 L8,0 L4,4 Z", false);
            Grid.SetColumn(up, 1);
            Grid.SetColumn(down, 1);
            Grid.SetRow(down, 1);

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.Children.Add(textBox);
            grid.Children.Add(up);
            grid.Children.Add(down);
            Content = grid;
            UpdateText();
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T? Maximum
        {
            get { return (T?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        protected abstract bool TryParse(string text, out T value);

        protected abstract T Step(T value, bool up);

        private RepeatButton CreateButton(string arrow, bool up)
        {
            Path path = new Path();
            path.Data = Geometry.Parse(arrow);
            path.Fill = Brushes.Black;
            RepeatButton button = new RepeatButton();
            button.Content = path;
            button.Padding = new Thickness(0);
            button.Focusable = false;
            button.Click += (sender, e) => StepValue(up);
            return button;
        }

        private void StepValue(bool up)
        {
            CommitText();
            T current = Value ?? default(T);
            SetCurrentValue(ValueProperty, Step(current, up));
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitText();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CommitText();
            }
        }

        /// <summary>
        /// Takes the typed text as the new value. Text that still shows the current value is left
        /// alone, so a value shown rounded by FormatString is not replaced by its rounded text.
        /// Empty text clears the value; text that does not parse is put back.
        /// </summary>
        private void CommitText()
        {
            string text = textBox.Text.Trim();
            if (text == Format(Value))
            {
                return;
            }
            T parsed;
            if (text.Length == 0)
            {
                SetCurrentValue(ValueProperty, null);
            }
            else if (TryParse(text, out parsed))
            {
                SetCurrentValue(ValueProperty, parsed);
            }
            UpdateText();
        }

        private string Format(T? value)
        {
            return value.HasValue ? value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : "";
        }

        private void UpdateText()
        {
            textBox.Text = Format(Value);
        }

        private T? Clamp(T? value)
        {
            if (!value.HasValue)
            {
                return value;
            }
            if (Minimum.HasValue && value.Value.CompareTo(Minimum.Value) < 0)
            {
                return Minimum;
            }
            if (Maximum.HasValue && value.Value.CompareTo(Maximum.Value) > 0)
            {
                return Maximum;
            }
            return value;
        }

        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            return ((UpDownBase<T>)d).Clamp((T?)baseValue);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> control = (UpDownBase<T>)d;
            control.UpdateText();
            if (control.ValueChanged != null)
            {
                control.ValueChanged(control, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
            }
        }

        /// <summary>
        /// Stores the clamped value itself, not only a coerced view of it, so a later wider range
        /// does not bring back a value that was out of range.
        /// </summary>
        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> control = (UpDownBase<T>)d;
            control.SetCurrentValue(ValueProperty, control.Clamp(control.Value));
        }

        private static void OnFormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UpDownBase<T>)d).UpdateText();
        }
    }
}
