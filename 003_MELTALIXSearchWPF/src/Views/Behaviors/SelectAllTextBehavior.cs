/*
 * Attaches to a TextBox so that gaining focus selects all its text and then runs an optional bound
 * command, while losing focus runs a second optional command. The handlers are hooked in
 * OnAttached and unhooked in OnDetaching, so the TextBox keeps no reference to the behavior once
 * it is detached.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MELTALIX.Search.WPF.Views.Behaviors
{
    public class SelectAllTextBehavior : Behavior<TextBox>
    {
        public static readonly DependencyProperty GotFocusCommandProperty =
            DependencyProperty.Register(nameof(GotFocusCommand), typeof(ICommand), typeof(SelectAllTextBehavior));

        public static readonly DependencyProperty LostFocusCommandProperty =
            DependencyProperty.Register(nameof(LostFocusCommand), typeof(ICommand), typeof(SelectAllTextBehavior));

        public ICommand GotFocusCommand
        {
            get { return (ICommand)GetValue(GotFocusCommandProperty); }
            set { SetValue(GotFocusCommandProperty, value); }
        }

        public ICommand LostFocusCommand
        {
            get { return (ICommand)GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.GotFocus += OnGotFocus;
            AssociatedObject.LostFocus += OnLostFocus;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.GotFocus -= OnGotFocus;
            AssociatedObject.LostFocus -= OnLostFocus;
            base.OnDetaching();
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // The text is selected before the command runs, so the command already sees it
            // selected. Both commands get a null parameter and are skipped when nothing is bound.
            AssociatedObject.SelectAll();
            GotFocusCommand?.Execute(null);
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            LostFocusCommand?.Execute(null);
        }
    }
}
