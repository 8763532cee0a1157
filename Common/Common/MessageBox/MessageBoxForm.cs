/*
 * Builds a fixed-size, always-on-top dialog entirely in the constructor, placing controls top
 * down: the icon at the corner, then the bold category label and the message label in a column to
 * its right, then an optional OK button. The window height is derived from whatever ends lowest,
 * so long text makes a taller box rather than a wider one.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Lorvolin.CA.OutlookIntegrationCommon.Common.MessageBox
{
    /// <summary>
    /// The add-in's message box: an icon, a bold category line, the message and its buttons.
    /// Without buttons it is a progress notice that its owner closes.
    /// </summary>
    public class MessageBoxForm : Form
    {
        #region Enums
        /// <summary>
        /// With None the form also loses its control box, so the user cannot close it and its owner
        /// must.
        /// </summary>
        public enum ButtonType
        {
            /// <summary>No buttons (a notice closed by its owner).</summary>
            None,
            OK
        }

        public enum IconType
        {
            Information,
            Warning,
            Error
        }
        #endregion

        #region Constructors
        public MessageBoxForm(string title, string category, string message, ButtonType buttonType, IconType iconType)
        {
            // Pixel spacing around and between controls, and the width at which both labels wrap.
            const int margin = 12;
            const int textWidth = 320;

            SuspendLayout();
            Text = title ?? string.Empty;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            // The title-bar close button is shown only when the dialog has buttons.
            ControlBox = buttonType != ButtonType.None;

            PictureBox picture = new PictureBox();
            picture.Image = GetIcon(iconType).ToBitmap();
            picture.SizeMode = PictureBoxSizeMode.AutoSize;
            picture.Location = new Point(margin, margin);
            Controls.Add(picture);

            int textLeft = picture.Right + margin;
            Label categoryLabel = new Label();
            categoryLabel.Name = "categoryLabel";
            categoryLabel.AutoSize = true;
            // A zero maximum height lets the auto-sized label wrap at 320 pixels and grow downward
            // without limit.
            categoryLabel.MaximumSize = new Size(textWidth, 0);
            categoryLabel.Font = new Font(Font, FontStyle.Bold);
            categoryLabel.Text = category ?? string.Empty;
            categoryLabel.Location = new Point(textLeft, margin);
            Controls.Add(categoryLabel);

            Label messageLabel = new Label();
            messageLabel.Name = "messageLabel";
            messageLabel.AutoSize = true;
            messageLabel.MaximumSize = new Size(textWidth, 0);
            messageLabel.Text = message ?? string.Empty;
            // Places the message half a margin (6 pixels) below the category, whatever height the
            // category reached after wrapping.
            messageLabel.Location = new Point(textLeft, categoryLabel.Bottom + margin / 2);
            Controls.Add(messageLabel);

            // Uses whichever is lower, the icon or the message; for example, icon bottom 44 and
            // message bottom 80 give 92.
            int bottom = System.Math.Max(picture.Bottom, messageLabel.Bottom) + margin;
            // The width ignores how long the text actually is; with an icon 32 pixels wide,
            // textLeft is 56 and the width is 388.
            int width = textLeft + textWidth + margin;
            if (buttonType == ButtonType.OK)
            {
                Button okButton = new Button();
                okButton.Text = "OK";
                okButton.DialogResult = DialogResult.OK;
                // Right-aligns the button under the text column.
                okButton.Location = new Point(width - margin - okButton.Width, bottom);
                Controls.Add(okButton);
                // Enter and Escape both close the dialog with OK.
                AcceptButton = okButton;
                CancelButton = okButton;
                bottom = okButton.Bottom + margin;
            }

            ClientSize = new Size(width, bottom);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Information is also the fallback for any value not listed.
        /// </summary>
        private static Icon GetIcon(IconType iconType)
        {
            switch (iconType)
            {
                case IconType.Warning:
                    return SystemIcons.Warning;
                case IconType.Error:
                    return SystemIcons.Error;
                default:
                    return SystemIcons.Information;
            }
        }
        #endregion
    }
}
