/*
 * A user control whose XAML binds to its own dependency properties: a list of MailWrapper items,
 * two header texts, a help text and a help tooltip. The constructor sets the root content's
 * DataContext to the control itself, so those inner bindings resolve against these properties. The
 * control's own DataContext stays free for the parent to use. A host fills the properties, and can
 * hook actions to the help image through AddHelperButtonHandler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValidationForm
{
    /// <summary>
    /// Interaction logic for EboksValidationList.xaml
    /// </summary>
    public partial class EboksValidationList : UserControl
    {
        public EboksValidationList()
        {
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }

        /// <summary>
        /// Each call adds another MouseDown subscription on the help image, so after repeated calls
        /// one click runs every handler. The mouse arguments are not passed to the action, and
        /// there is no matching way to detach it.
        /// </summary>
        public void AddHelperButtonHandler(Action handler)
        {
            imageHelp.MouseDown += (sender, e) => handler();
        }

        /// <summary>
        /// It is registered without metadata, so it reads null until a host sets or binds it. The
        /// CLR property below only wraps GetValue and SetValue, and the other properties follow the
        /// same pattern.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
                                        typeof(IEnumerable<MailWrapper>),
                                        typeof(EboksValidationList));

        public IEnumerable<MailWrapper> ItemsSource
        {
            get
            {
                return (IEnumerable<MailWrapper>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register("HelpText",
                                        typeof(string),
                                        typeof(EboksValidationList));

        public string HelpText
        {
            get
            {
                return (string)GetValue(HelpTextProperty);
            }
            set
            {
                SetValue(HelpTextProperty, value);
            }
        }

        public static readonly DependencyProperty Header1Property =
            DependencyProperty.Register("Header1",
                                        typeof(string),
                                        typeof(EboksValidationList));

        public string Header1
        {
            get
            {
                return (string)GetValue(Header1Property);
            }
            set
            {
                SetValue(Header1Property, value);
            }
        }

        public static readonly DependencyProperty Header2Property =
            DependencyProperty.Register("Header2",
                                        typeof(string),
                                        typeof(EboksValidationList));

        public string Header2
        {
            get
            {
                return (string)GetValue(Header2Property);
            }
            set
            {
                SetValue(Header2Property, value);
            }
        }

        public static readonly DependencyProperty HelpTooltipProperty =
            DependencyProperty.Register("HelpTooltip",
                                        typeof(string),
                                        typeof(EboksValidationList));

        public string HelpTooltip
        {
            get
            {
                return (string)GetValue(HelpTooltipProperty);
            }
            set
            {
                SetValue(HelpTooltipProperty, value);
            }
        }
    }
}
