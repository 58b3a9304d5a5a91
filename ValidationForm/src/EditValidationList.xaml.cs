/*
 * An editable variant of the validation list control. It carries the same self-bound properties as
 * EboksValidationList: items, headers, help text and tooltip. It adds one more,
 * ExternalRecipientsRequireApproval. The constructor points the root content's DataContext at the
 * control, so the XAML binds to these dependency properties directly. The parent's DataContext is
 * left untouched. Actions for the help image are attached through AddHelperButtonHandler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValidationForm
{
    /// <summary>
    /// Interaction logic for EditValidationList.xaml
    /// </summary>
    public partial class EditValidationList : UserControl
    {
        public EditValidationList()
        {
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }

        /// <summary>
        /// Every call adds one more MouseDown subscription, so the handlers pile up across calls.
        /// Sender and event arguments are dropped before the action runs.
        /// </summary>
        public void AddHelperButtonHandler(Action handler)
        {
            imageHelp.MouseDown += (sender, e) => handler();
        }

        /// <summary>
        /// It has no registered default, so it reads null until it is set or bound. The wrapping
        /// property adds no logic beyond GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
                                        typeof(IEnumerable<MailWrapper>),
                                        typeof(EditValidationList));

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
                                        typeof(EditValidationList));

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
                                        typeof(EditValidationList));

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
                                        typeof(EditValidationList));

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
                                        typeof(EditValidationList));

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


        /// <summary>
        /// As a bool registered without metadata, it reads false until a host sets or binds it. The
        /// string properties above start as null instead.
        /// </summary>
        public static readonly DependencyProperty ExternalRecipientsRequireApprovalProperty =
            DependencyProperty.Register("ExternalRecipientsRequireApproval",
                                        typeof(bool),
                                        typeof(EditValidationList));

        public bool ExternalRecipientsRequireApproval
        {
            get
            {
                return (bool)GetValue(ExternalRecipientsRequireApprovalProperty);
            }
            set
            {
                SetValue(ExternalRecipientsRequireApprovalProperty, value);
            }
        }
    }
}
