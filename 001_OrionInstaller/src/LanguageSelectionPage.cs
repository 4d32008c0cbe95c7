/*
 * Lets the user pick the installer language from a list built from the cultures that have their
 * own embedded resource set. The choice is stored in the shared installer settings. On load the
 * page tries to read a saved locale and fills the list box and a parallel list of culture names in
 * the same order. It then preselects the entry whose first two letters match the saved or current
 * culture. On Next the selected culture is expanded to a full name where needed, saved as
 * user-selected, applied to the UI thread and pushed to the wizard's controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using log4net;
using OrionInstallerLib;
using Wizard.UI;

namespace OrionInstaller
{
    internal class LanguageSelectionPage : InstallerInternalWizardPage
    {
        #region private field
                
        private Label labelWhichLanguage;
        private ListBox listBoxLanguageSelection;
        private readonly InstallerSettings _settings;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Height in pixels given to every list item; DrawItem centres the text within this same
        /// value.
        /// </summary>
        private const        int     ItemHeight = 35;

        private LinkLabel linkLabelKB;

        /// <summary>
        /// Parallel to the list box items: entry i is the culture name for item i, so both must be
        /// added together and in the same order.
        /// </summary>
        protected List<string> LanguageIndex;

        #endregion private field

        #region constructor
        public LanguageSelectionPage(InstallerSettings settings)
        {
            _settings = settings;

            LanguageIndex = new List<string>();
            
            InitializeComponent();
        }
        #endregion constructor
        
        #region private methods

        private void InitializeComponent()
        {
            this.labelWhichLanguage = new System.Windows.Forms.Label();
            this.listBoxLanguageSelection = new System.Windows.Forms.ListBox();
            this.linkLabelKB = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // labelWhichLanguage
            // 
            this.labelWhichLanguage.AutoSize = true;
            this.labelWhichLanguage.Location = new System.Drawing.Point(25, 69);
            this.labelWhichLanguage.MaximumSize = new System.Drawing.Size(500, 0);
            this.labelWhichLanguage.Name = "labelWhichLanguage";
            this.labelWhichLanguage.Size = new System.Drawing.Size(402, 13);
            this.labelWhichLanguage.TabIndex = 1;
            this.labelWhichLanguage.TabStop = true;
            this.labelWhichLanguage.Text = "Which language do you want Orion to use? This selection cannot be changed later.";
            this.labelWhichLanguage.ClientSizeChanged += new System.EventHandler(this.labelWhichLanguage_ClientSizeChanged);
            // 
            // listBoxLanguageSelection
            // 
            this.listBoxLanguageSelection.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listBoxLanguageSelection.FormattingEnabled = true;
            this.listBoxLanguageSelection.ItemHeight = 25;
            this.listBoxLanguageSelection.Location = new System.Drawing.Point(64, 117);
            this.listBoxLanguageSelection.Name = "listBoxLanguageSelection";
            this.listBoxLanguageSelection.Size = new System.Drawing.Size(377, 186);
            this.listBoxLanguageSelection.TabIndex = 2;
            this.listBoxLanguageSelection.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBoxLanguageSelection_DrawItem);
            this.listBoxLanguageSelection.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.listBoxLanguageSelection_MeasureItem);
            // 
            // linkLabelKB
            // 
            this.linkLabelKB.AutoSize = true;
            this.linkLabelKB.Location = new System.Drawing.Point(25, 82);
            this.linkLabelKB.Name = "linkLabelKB";
            this.linkLabelKB.Size = new System.Drawing.Size(207, 13);
            this.linkLabelKB.TabIndex = 3;
            this.linkLabelKB.TabStop = true;
            this.linkLabelKB.Text = "How will this selection affect the software?";
            this.linkLabelKB.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelKB_LinkClicked);
            // 
            // LanguageSelectionPage
            // 
            this.Controls.Add(this.labelWhichLanguage);
            this.Controls.Add(this.linkLabelKB);
            this.Controls.Add(this.listBoxLanguageSelection);
            this.Name = "LanguageSelectionPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.LanguageSelectionPage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.LanguageSelectionPage_WizardNext);
            this.ChangeUiCulture += new Wizard.UI.ChangeUICulture(this.LanguageSelectionPage_ChangeUiCulture);
            this.Load += new System.EventHandler(this.LanguageSelectionPage_Load);
            this.Controls.SetChildIndex(this.listBoxLanguageSelection, 0);
            this.Controls.SetChildIndex(this.linkLabelKB, 0);
            this.Controls.SetChildIndex(this.labelWhichLanguage, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region events
        
        private void listBoxLanguageSelection_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            // With OwnerDrawVariable the list box asks for each item's height, and every item gets
            // the same value.
            e.ItemHeight = ItemHeight;

        }

        /// <summary>
        /// Action on draw listbox item.
        /// </summary>
        private void listBoxLanguageSelection_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when there is nothing to draw, such as for an empty list.
            if (e.Index == -1)
            {
                return;
            }

            // Starts with the selected-text brush and switches to the normal text brush for
            // unselected items.
            Brush brush = SystemBrushes.HighlightText;
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
            }
            else
            {
                e.Graphics.FillRectangle(SystemBrushes.Window, e.Bounds);
                brush = SystemBrushes.WindowText;
            }

            var text = this.listBoxLanguageSelection.Items[e.Index].ToString();
            // Vertical centring: (int)(35/2f) is 17, minus half the font size in points. For an
            // 8.25 point font at Bounds.Y 0 this gives 12.875, truncated to 12.
            e.Graphics.DrawString(text, this.Font, brush, e.Bounds.X, (int)(e.Bounds.Y + (int)(ItemHeight/2f) - this.Font.SizeInPoints/2f));
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Action on page load.
        /// Sets the variables to the appropriate values.
        /// </summary>
        private void LanguageSelectionPage_Load(Object sender, EventArgs e)
        {
            try
            {
                // A locale stored by an earlier run, if any, becomes the default selection below.
                _settings.InstallerCulture = Registry3264.LoadLocaleConfiguration();
            }
            catch (Exception)
            {
                //There could be an exception when opening key without sufficient permission.
                //We don't consider this as error.
                //We simply treat this as if not found.
            }
            /* List resources */
            foreach (var item in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {

                // Writes each embedded resource name to the console; nothing else uses this
                // output.
                Console.WriteLine(item);
            }

            // English is always the first entry and is stored as the two-letter "en", which
            // WizardNext expands to "en-US".
            LanguageIndex.Add("en");
            this.listBoxLanguageSelection.Items.Add("English is my preferred language.");
            var resourceManager = new ResourceManager("OrionInstaller.TextContent", Assembly.GetExecutingAssembly()); 
            // AllCultures holds the framework's cultures too; Mono lists none for FrameworkCultures.
            foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                
                // tryParents is false, so only cultures with their own resource set are listed.
                // The invariant culture is skipped so the neutral resources do not add an entry.
                if (resourceManager.GetResourceSet(ci, true, false) != null && ci.LCID != CultureInfo.InvariantCulture.LCID)
                {
                    // One or no configured languages means no filter; otherwise only listed
                    // culture names appear.
                    if (_settings.SupportedLanguages.Count <= 1 || _settings.SupportedLanguages.Contains(ci.TextInfo.CultureName))
                    {
                        // Pseudo-locales appear only when they are enabled in the settings.
                        if (_settings.IsPseudoLocalesEnabled || !InstallerSettings.PseudoLocales.Contains(ci.TextInfo.CultureName))
                        {
                            if (ci.TextInfo.CultureName.Equals("ja-JP") && !Registry3264.IsEastAsianLanguageSupported())
                            {
                                // Without East Asian support, the Japanese entry uses a fixed
                                // English sentence instead of its resource text.
                                listBoxLanguageSelection.Items.Add("Japanese is my preferred language.");
                            }
                            else
                            {
                                this.listBoxLanguageSelection.Items.Add(resourceManager.GetObject("InstallerPreferredLanguage", ci).ToString());
                            }
                            LanguageIndex.Add(ci.TextInfo.CultureName);
                        }
                    }
                    
                }
            }
            
            // The saved locale wins; without one, the program's current UI culture picks the
            // default.
            SelectIndex(_settings.InstallerCulture ?? Program.CurrentUIculture);
        }

        private void LanguageSelectionPage_WizardNext(Object sender, WizardPageEventArgs e)
        {
            // set install culture from combobox selection
            if (this.listBoxLanguageSelection.SelectedIndex == -1)
            {
                // fallback to en-US
                _settings.InstallerCulture = "en-US";
                // With no selection the culture falls back to en-US. It is not marked as chosen by
                // the user, and the thread culture is not changed.
                return;
            }

            var culture = this.LanguageIndex[this.listBoxLanguageSelection.SelectedIndex];
            // Two-letter entries are expanded to a full culture, e.g. "en" becomes "en-US"; any
            // other two-letter code is kept unchanged.
            if (culture.Length == 2)
            {
                if (String.CompareOrdinal(culture, 0, "en", 0, 2) == 0)
                {
                    culture = "en-US";
                }
                else if (String.CompareOrdinal(culture, 0, "is", 0, 2) == 0)
                {
                    culture = "is-IS";
                }
                else if (String.CompareOrdinal(culture, 0, "ja", 0, 2) == 0)
                {
                    culture = "ja-JP";
                }
                else if (String.CompareOrdinal(culture, 0, "sw", 0, 2) == 0)
                {
                    culture = "sw-KE";
                }
                else if (String.CompareOrdinal(culture, 0, "fo", 0, 2) == 0)
                {
                    culture = "fo-FO";
                }
                else if (String.CompareOrdinal(culture, 0, "he", 0, 2) == 0)
                {
                    culture = "he-IL";
                }
                else if (String.CompareOrdinal(culture, 0, "de", 0, 2) == 0)
                {
                     culture = "de-DE";
                }
            }

            _settings.InstallerCulture = culture;
            // Records that the culture came from this page rather than from the registry or the
            // program default.
            _settings.InstallerCultureSelectedByUser = true;
            try
            {
                // A culture name that CultureInfo rejects is only logged; the stored setting keeps
                // the chosen value.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            }
            catch (Exception)
            {
                _log.ErrorFormat("Current UI culture can not be setted");
            }

            if (this.FindForm() is InstallWizardSheet wizardSheet)
            {
                wizardSheet.UpdateTextInControls();
            }
        }

        /// <summary>
        /// Actions after appearing of this page.
        /// Sets the buttons and selects index depending on 
        /// the value stored in "installerCulture".
        /// </summary>
        private void LanguageSelectionPage_SetActive(Object sender,
            CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

            // Reselects from the stored culture; when it is null, the current selection is left as
            // it was.
            SelectIndex(_settings.InstallerCulture);
        }
        #endregion events

        #region private methods

        private void SelectIndex(string key)
        {
            // Keys shorter than two letters cannot be compared by prefix and leave the selection
            // unchanged.
            if (key == null || key.Length < 2)
            {
                return;
            }

            for (var i = 0; i < LanguageIndex.Count; i++)
            {
                // Matching uses only the first two letters, case-insensitively, and the first hit
                // wins; a key "en-GB" selects the "en" entry at index 0.
                if (LanguageIndex[i].Length >= 2 && String.Compare(LanguageIndex[i].Substring(0, 2), key.Substring(0, 2), true) == 0)
                {
                    this.listBoxLanguageSelection.SelectedIndex = i;
                    break;
                }
            }
            // When nothing matched and nothing was selected before, the first entry (English) is
            // selected.
            if (this.listBoxLanguageSelection.SelectedIndex == -1 && this.listBoxLanguageSelection.Items.Count > 0)
            {
                this.listBoxLanguageSelection.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Change culture for this page.
        ///</summary>
        private void LanguageSelectionPage_ChangeUiCulture(Object sender,
                                                           UICultureEventArgs e)
        {
            this.labelWhichLanguage.Text = TextContent.OINSTDATA_VB1_85;

            if (linkLabelKB.Links.Count > 0)
            {
                // The help link's language follows the current resource language.
                linkLabelKB.Links[0].LinkData = $"http://docs.example/documentation/kbLoader.aspx?lang={TextContent.CurrentHelpLanguage}&kb=3614";
            }
        }
        
        private void linkLabelKB_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                OpenUrlLink(e.Link.LinkData.ToString(), true);

            }
            catch (Exception ex)
            {

                _log.ErrorFormat("Opening URL {0} failed with exception: {1}", e.Link.LinkData, ex);

            }
        }

        /// <summary>
        /// The label auto-sizes with a 500 pixel maximum width, so longer translated text wraps and
        /// grows its height.
        /// </summary>
        private void labelWhichLanguage_ClientSizeChanged(object sender, EventArgs e)
        {
            MoveLinkLabel();
        }

        private void MoveLinkLabel()
        {
            // Keeps the link 5 pixels below the label's bottom edge: with the label at Y 69 and 13
            // pixels high, the link moves to Y 87.
            this.linkLabelKB.Location = new Point(this.linkLabelKB.Location.X, this.labelWhichLanguage.Location.Y + this.labelWhichLanguage.Height + 5);
        }

        #endregion private methods

        #endregion
    }
}
