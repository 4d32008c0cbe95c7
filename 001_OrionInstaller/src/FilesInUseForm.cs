/*
 * A fixed dialog that lists files in use and offers Retry, Ignore and Exit. Each button's designer
 * DialogResult closes the form and returns that choice to the ShowDialog caller.
 */
namespace OrionInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public partial class FilesInUseForm : Form
    {
        public FilesInUseForm(IEnumerable<string> filesInUse, string instructionsLabel)
        {
            InitializeComponent();

            // A null or empty argument falls back to the default localized instructions.
            this._label.Text = string.IsNullOrEmpty(instructionsLabel) ? TextContent.OINSTDATA_VB1_25 : instructionsLabel;
            Text = TextContent.OINSTDATA_VB1_26;
            this._buttonRetry.Text = TextContent.OINSTDATA_VB1_27;
            this._buttonIgnore.Text = TextContent.OINSTDATA_VB1_28;
            this._buttonAbort.Text = TextContent.OINSTDATA_VB1_29;

            // Sorts case-insensitively under the current culture, so "b.dll","A.dll" is listed as
            // "A.dll","b.dll"; duplicates are kept.
            this._list.Items.AddRange(filesInUse.OrderBy(x => x, StringComparer.CurrentCultureIgnoreCase).ToArray());
        }
    }
}
