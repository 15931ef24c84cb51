// Plain stand-in for MaterialDesignThemes.Wpf (not served here) with only what the program uses:
// HintAssist, PackIcon (blank), NumericUpDown and DecimalUpDown (a text box named PART_TextBox
// bound to Value), and MaterialDesign.xaml with the two style keys the windows name.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    }

    public enum PackIconKind { Pencil, ChevronRight, ChevronLeft, ChevronDown, ChevronUp }

    /// <summary>Blank placeholder for the icon font, 16 x 16 as the icon is by default.</summary>
    public class PackIcon : Control
    {
        static PackIcon()
        {
            WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        }

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    public class UpDownBase<T> : Control where T : IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(default(T)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(default(T)));

        public UpDownBase()
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Value))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });
            // The template holds only the text box, without the increase and decrease buttons of
            // the MaterialDesignThemes control, so the value changes by typing alone.
            Template = new ControlTemplate(GetType()) { VisualTree = textBox };
        }

        public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public T Minimum { get => (T)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public T Maximum { get => (T)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        /// <summary>Keeps Value within Minimum..Maximum once a maximum above the minimum is set.</summary>
        private static object CoerceValue(DependencyObject d, object value)
        {
            var upDown = (UpDownBase<T>)d;
            T v = (T)value;
            if (upDown.Maximum.CompareTo(upDown.Minimum) <= 0) return v;
            if (v.CompareTo(upDown.Minimum) < 0) return upDown.Minimum;
            if (v.CompareTo(upDown.Maximum) > 0) return upDown.Maximum;
            return v;
        }
    }

    public class NumericUpDown : UpDownBase<int> { }

    public class DecimalUpDown : UpDownBase<decimal> { }
}
