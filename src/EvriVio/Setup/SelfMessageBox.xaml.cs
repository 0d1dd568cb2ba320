/*
 * A modal message dialog with two button layouts. The static Show overloads build it, make
 * App.ActiveWindow its owner when one is set, fill in the text, and return ShowDialog's result.
 * The layout chosen at construction is kept in messageBoxType, which also decides what the close
 * button returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EvriVio.Setup
{
    /// <summary>
    /// SelfMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class SelfMessageBox : Window
    {
        /// <summary>
        /// Set once by the constructor and read by Close_Click.
        /// </summary>
        private MessageBoxType messageBoxType = MessageBoxType.Nomal;

        public enum MessageBoxType
        {
            Nomal,
            YesAndNo
        }
        public SelfMessageBox(MessageBoxType defaultButtontype)
        {
            InitializeComponent();
            messageBoxType = defaultButtontype;
            // Nomal shows only the single-button grid and YesAndNo only the two-button grid;
            // Hidden still reserves the hidden grid's layout space.
            switch (defaultButtontype)
            {
                case MessageBoxType.Nomal:
                    grid_onebutton.Visibility = System.Windows.Visibility.Visible;
                    grid_twobutton.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case MessageBoxType.YesAndNo:
                    grid_onebutton.Visibility = System.Windows.Visibility.Hidden;
                    grid_twobutton.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Closing a Nomal box counts as acknowledgement and returns true, while closing a YesAndNo
        /// box counts as declining and returns false.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if(messageBoxType ==MessageBoxType.Nomal)
                this.DialogResult = true;
            else
                this.DialogResult = false;
            this.Close();
        }

        private void button_yes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void button_no_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Blocks until the box closes and returns the DialogResult set by whichever handler closed
        /// it.
        /// </summary>
        public static bool? Show(string message, MessageBoxType defaultButtontype = MessageBoxType.Nomal)
        {
            SelfMessageBox win = new SelfMessageBox(defaultButtontype);
            if (App.ActiveWindow != null)
                win.Owner = App.ActiveWindow;
            win.Message = message;
            return win.ShowDialog();
        }

        /// <summary>
        /// Works like the other overload but also replaces the two button captions; they are set
        /// after construction, so they override whatever the XAML defines.
        /// </summary>
        public static bool? Show(string message, MessageBoxType defaultButtontype, string cancelText, string confirmText)
        {
            SelfMessageBox win = new SelfMessageBox(defaultButtontype);
            if (App.ActiveWindow != null)
                win.Owner = App.ActiveWindow;
            win.Message = message;
            win.CancelText = cancelText;
            win.ConfirmText = confirmText;
            return win.ShowDialog();
        }

        public string Message
        {
            get
            {
                return textBlock.Text;
            }
            set
            {
                textBlock.Text = value;
                // A null or empty message collapses the text block so it takes no space in the
                // layout.
                if (string.IsNullOrEmpty(value))
                {
                    textBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    textBlock.Visibility = Visibility.Visible;
                }
            }
        }

        public string CancelText
        {
            get
            {
                // Returns the caption as text by calling ToString on the button's content.
                return cancelButton.Content.ToString();
            }
            set
            {
                cancelButton.Content = value;
            }
        }

        public string ConfirmText
        {
            get
            {
                return confirmButton.Content.ToString();
            }
            set
            {
                confirmButton.Content = value;
            }
        }
    }
}
