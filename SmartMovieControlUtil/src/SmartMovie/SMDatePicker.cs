/*
 * Extends the WPF DatePicker with two bindable properties. One of them, IsInitial, is switched to
 * true whenever the selected date changes after the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    public class SMDatePicker : DatePicker
    {
        public static readonly DependencyProperty IsInitialProperty =
            DependencyProperty.Register("IsInitial", typeof(bool), typeof(SMDatePicker), new PropertyMetadata(false));

        public bool IsInitial
        {
            get { return (bool)GetValue(IsInitialProperty); }
            set { SetValue(IsInitialProperty, value); }
        }

        public static readonly DependencyProperty DefaultTextProperty =
            DependencyProperty.Register("DefaultText", typeof(string), typeof(SMDatePicker), new PropertyMetadata(string.Empty));

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);

            // Date changes applied before loading, such as an initial binding, leave IsInitial as
            // it is, and nothing here ever sets it back to false.
            if (IsLoaded)
            {
                IsInitial = true;
            }
        }
    }
}
