/*
 * Fluent helpers that build simple Windows Forms layouts in code. Each add method creates a
 * control, attaches it to the given parent through AddChild and returns it, so calls can nest and
 * chain. Panels are auto-sizing, non-wrapping FlowLayoutPanels flowing left-to-right or top-down,
 * and AddChild un-anchors any child placed in a left-to-right panel. When the tree is built,
 * showInNewWindow bounds the form to a share of the primary screen and shows it modally.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using com.zenterio;

namespace System.Windows.Forms
{
    public static class WindowsFormsUiExtensions
    {
        #region Window Layout

        /// <summary>
        /// Shows the form as a modal, topmost dialog and returns only when it closes. Size is kept
        /// between 300x200 and 70% of the primary screen's working area; a 1920x1040 working area
        /// caps it at 1344x728, and AutoScroll adds scrollbars past that. With
        /// windowsShouldUseMinNeededSize the form also shrinks to fit its content; otherwise the
        /// default AutoSizeMode lets it only grow.
        /// </summary>
        public static void showInNewWindow(this Form windowToShow, bool windowsShouldUseMinNeededSize = true)
        {
            windowToShow.AutoSize = true;
            var factor = 0.7f; // 70% of the screen
            windowToShow.AutoScroll = true;
            windowToShow.MinimumSize = new System.Drawing.Size(300, 200);
            var screen = Screen.PrimaryScreen.WorkingArea;
            windowToShow.MaximumSize = new System.Drawing.Size((int)(screen.Width * factor), (int)(screen.Height * factor));
            windowToShow.TopMost = true;
            if (windowsShouldUseMinNeededSize)
                windowToShow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Application.EnableVisualStyles();
            windowToShow.ShowDialog();
        }

        /// <summary>
        /// Returns the same control typed as T, so callers keep the concrete type for further
        /// setup.
        /// </summary>
        public static T AddChild<T>(this Control self, T v) where T : Control
        {
            self.Controls.Add(v);
            setupChildAlignment(parent:self, child: v);
            return v;
        }

        public static FlowLayoutPanel addHorizontalPanel(this Control self, int borderPadding = 4, int childrenMargin = 4, bool centerInParent = false)
        {
            return self.addPanel(FlowDirection.LeftToRight, borderPadding, childrenMargin);
        }

        public static FlowLayoutPanel addVerticalPanel(this Control self, int borderPadding = 4, int childrenMargin = 4)
        {
            return self.addPanel(FlowDirection.TopDown, borderPadding, childrenMargin);
        }
        #endregion

        #region UI Controls

        /// <summary>
        /// Padding is the inner gap between the panel border and its children; childrenMargin
        /// becomes this panel's own Margin, the space around it within its parent. Because
        /// WrapContents is false, children stay in one row or column, and AutoScroll handles
        /// overflow.
        /// </summary>
        public static FlowLayoutPanel addPanel(this Control self, FlowDirection dir, int borderPadding, int childrenMargin)
        {
            return self.AddChild(new FlowLayoutPanel
            {
                FlowDirection = dir,
                AutoScroll = true,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false,
                Padding = new Padding(borderPadding),
                Margin = new Padding(childrenMargin)
            });
        }

        public static CheckBox addCheckBox(this Control self, string text, bool isChecked, Action<CheckBox, bool> onChange)
        {
            var checkbox = self.AddChild(new CheckBox
            {
                Text = text,
                Checked = isChecked,
                AutoSize = true,
            });
            // Click fires only on user interaction, so setting Checked from code does not invoke
            // onChange.
            checkbox.Click += (a, b) => { onChange(checkbox, checkbox.Checked); };
            return checkbox;
        }

        /// <summary>
        /// Places the caption label and the input side by side in a new horizontal panel, and
        /// returns the input box.
        /// </summary>
        public static RichTextBox addTextInput(this Control self, string caption, string value, Func<string, bool> onTextChanged)
        {
            var panel = self.addHorizontalPanel();
            panel.addLabel(caption);
            return panel.addTextInput(value, onTextChanged);
        }

        public static RichTextBox addTextInput(this Control self, string value, Func<string, bool> onTextChanged)
        {
            var control = self.AddChild(new RichTextBox
            {
                Text = value,
                AutoSize = true,
                Height = 23,
            });
            // onTextChanged acts as a validator, and value holds the last accepted text. Rejected
            // text is reset to value, which raises TextChanged again; the equality check ends that
            // second pass without calling the callback. For example, value "ab", the user types
            // "abc", the callback returns false, the text returns to "ab", and the re-entered
            // handler returns at once.
            control.TextChanged += (a, b) =>
            {
                if (control.Text == value)
                    return;
                if (!onTextChanged(control.Text))
                    control.Text = value;
                else
                    value = control.Text;
            };
            return control;
        }

        public static Button addButton(this Control self, string text, Action<Button> onClick)
        {
            var button = self.AddChild(new Button
            {
                Text = text,
                AutoSize = true,
            });
            // The button itself is passed back, so one handler can serve several buttons.
            button.Click += (a, b) => { onClick(button); };
            return button;
        }

        public static Label addLabel(this Control self, string text, float scaleFactor = 1.0f)
        {
            var label = self.AddChild(new Label
            {
                Text = text,
                AutoSize = true
            });
            // The font is replaced only when a real scaling is asked for.
            if (scaleFactor != 1.0f)
                label.scaleFontSize(scaleFactor);
            return label;
        }


        private static void setupChildAlignment(Control parent, Control child)
        {
            // In a left-to-right flow panel, Anchor None centres a shorter control within the
            // row's height instead of pinning it to the top.
            if (parent is FlowLayoutPanel p && p.FlowDirection == FlowDirection.LeftToRight)
                child.Anchor = AnchorStyles.None;
        }

        /// <summary>
        /// Keeps the family and style and scales only the size; for example, factor 2 turns a
        /// 9-point font into 18.
        /// </summary>
        public static void scaleFontSize(this Label l, float factor)
        {
            var f = l.Font;
            l.Font = new System.Drawing.Font(f.FontFamily, f.Size * factor, f.Style);
        }

        #endregion
    }


}
