/*
 * Shows a placeholder view while an external Windows application's mode is active. The constructor
 * fills one bold label with usage notes built from the application's title, and the key override
 * lets only three Ctrl-Shift combinations reach the base handler.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Agilent.SA.ExternalApp;
using System.Text;
using Agilent.SA.WindowsAPI;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Keys = System.Windows.Forms.Keys;

namespace Agilent.SA.ExternalApp
{
    /// <summary>
    /// Summary description for ExternalApplicationView.
    /// </summary>
    public class ExternalApplicationView : Agilent.SA.Application.Controls.ApplicationView
    {
        private System.ComponentModel.IContainer components;
        private Label _appNameLabel;

        public ExternalApplicationView()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// When theApp is null the label keeps the designer's "Important Notes:" text.
        /// </summary>
        public ExternalApplicationView(InstrumentStyle theStyle, IApplication theApp)
            : base(theStyle, theApp)
        {
            InitializeComponent();

            // Validates the Application so that we know it exists.
            if (theApp != null)
            {
                string title = theApp.ApplicationInfo.Title;
                StringBuilder sb = new StringBuilder();
                // The title appears three times in the notes, and runs of Environment.NewLine
                // produce the blank lines between points.
                sb.Append("- " + title + " ").Append("application is a Windows application. Operation with");
                sb.Append(Environment.NewLine).Append("  a mouse and keyboard installed is recommended. ");
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine).Append("- When the " + title + " mode is selected, access to the ");
                sb.Append(Environment.NewLine).Append("  hardkeys and softkeys will be limited. For hardkey / softkey");
                sb.Append(Environment.NewLine).Append("  information, see the ").Append(title).Append(" application help.");
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append("- To change modes use the mouse to switch back to MXA ");
                sb.Append(Environment.NewLine).Append("  application and use the Mode hardkey to select mode.");

                // Because the label is AutoSize, it grows to fit the multi-line text.
                _appNameLabel.Text = sb.ToString();
            }
        }

        #region Keystroke bypassing
        /// <summary>
        /// The switch has no default case, so any key not listed is dropped. Each case matches only
        /// the exact flag combination: Ctrl-Shift-L is forwarded, but Ctrl-L alone is not.
        /// </summary>
        protected override void InternalProcessKeys(Keys e)
        {
            switch (e)
            {
                case Keys.L | Keys.Shift | Keys.Control:	// CTRL-Shift-L
                case Keys.M | Keys.Shift | Keys.Control:	// CTRL-Shift-M
                case Keys.Y | Keys.Shift | Keys.Control:	// CTRL-Shift-Y
                    base.InternalProcessKeys(e);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// The components container is disposed only on an explicit Dispose(true) and only if it
        /// exists. The base class then releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._appNameLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _appNameLabel
            // 
            this._appNameLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left)));
            this._appNameLabel.AutoSize = true;
            this._appNameLabel.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._appNameLabel.Location = new System.Drawing.Point(30, 38);
            this._appNameLabel.Name = "_appNameLabel";
            this._appNameLabel.Size = new System.Drawing.Size(204, 29);
            this._appNameLabel.TabIndex = 0;
            this._appNameLabel.Text = "Important Notes:";
            this._appNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ExternalApplicationView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._appNameLabel);
            this.Name = "ExternalApplicationView";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
