/*
 * Shows install progress as a wizard page. On activation it disables the wizard buttons and starts
 * a BackgroundWorker, which passes settings to the InstallChain as installer variables, starts the
 * install and waits for it. The chain's events may arrive off the UI thread, so the handlers wired
 * in InitializeChainEventHandlers marshal onto the UI thread before they touch controls or show
 * dialogs. Invoke blocks until the user answers, so the chain can read the chosen Result. When the
 * worker ends, the wizard sheet shows either the failure page or the finished page. The page also
 * lays out optional clickable images from the settings, each of which opens a link.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;
using Wizard.UI;
using log4net;
using System.Reflection;

namespace OrionInstaller
{
    using OrionInstallerLib.Variables;

    public partial class InstallProgressPage : InstallerInternalWizardPage
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly InstallerSettings _settings;
        private readonly InstallChain _installChain;
        private readonly UpgradeManager _upgradeManager;

        public InstallProgressPage( InstallerSettings settings, InstallChain chain, UpgradeManager upgradeManager )
        {
            _settings = settings;
            _installChain = chain;
            _upgradeManager = upgradeManager;

            // InitializeComponent must run first so that Banner, the label and the panel exist
            // before the title substitution and the icon layout below use them.
            InitializeComponent();
            InitializeChainEventHandlers();

            Banner.Title.Text = Banner.Title.Text.Replace( "{Name}", _settings.InstallName );

            // Each SocialIcons entry pairs an image path (Item1) with a link (Item2), which is
            // kept in the PictureBox Tag for the click handler. Entries whose file is missing are
            // skipped without advancing the offset, so the next image takes their slot. Images sit
            // side by side with a 7-pixel gap: the first at Left 17, the second at 17 + 465 + 7 =
            // 489.
            if (_settings.SocialIcons.Count > 0)
            {
                int iconOffset = 0;
                foreach (var socialIcon in _settings.SocialIcons)
                {
                    string source = socialIcon.Item1;
                    string target = socialIcon.Item2;

                    if (File.Exists(source))
                    {
                        var pictureBox = new PictureBox();
                        pictureBox.Load(source);
                        pictureBox.MouseEnter += PictureBoxMouseEnter;
                        pictureBox.MouseLeave += PictureBoxMouseLeave;
                        pictureBox.MouseClick += PictureBoxClicked;

                        panelSocialIcons.Controls.Add(pictureBox);

                        pictureBox.Tag = target;
                        pictureBox.Width = 465;
                        pictureBox.Height = 104;
                        pictureBox.Top = 30;
                        pictureBox.Left = 17 + iconOffset;
                        pictureBox.BringToFront();

                        iconOffset += pictureBox.Width + 7;
                    }
                }
            }
            else
            {
                // With no icons configured the panel is hidden; SetActive also hides it when
                // there is no internet connection.
                panelSocialIcons.Visible = false;
            }
        }

        /// <summary>
        /// The cursor is set on the page itself: a hand while over an image, and back to the arrow
        /// when the pointer leaves.
        /// </summary>
        private void PictureBoxMouseEnter(object sender, EventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void PictureBoxMouseLeave(object sender, EventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Opens the link that the constructor stored in the image's Tag and ignores senders that
        /// are not a PictureBox. Any exception from OpenUrlLink is logged so it does not escape the
        /// click event.
        /// </summary>
        private void PictureBoxClicked(object sender, MouseEventArgs e)
        {
            var picturebox = sender as PictureBox;
            if (picturebox == null)
            {
                return;
            }

            string target = picturebox.Tag.ToString();

            try
            {
              this.OpenUrlLink(target, true);
            }
            catch (Exception exception)
            {
                log.Error($"Can't lunch url link: {target}", exception);
            }
        }

        /// <summary>
        /// Subscribes to the chain once, from the constructor. Each handler may be raised on a
        /// non-UI thread, and the Set and Show methods it calls handle the marshalling.
        /// </summary>
        private void InitializeChainEventHandlers()
        {
            _installChain.InstallerBegin += ( s, e ) =>
            {
                log.DebugFormat( "Installer {0} Starting", e.InstallerInfo.DisplayName );
                // The installer's own format string receives its display name, and SetDisplayText
                // then wraps that result again in the localized progress text.
                SetDisplayText( String.Format( e.InstallerInfo.InstallFormatString, e.InstallerInfo.DisplayName ) );
            };

            _installChain.InstallerEnd += ( s, e ) =>
            {
                log.DebugFormat( "Installer {0} Ending", e.InstallerInfo.DisplayName );
            };

            _installChain.ProgressUpdate += ( s, e ) => { SetProgressValue( e.PercentComplete ); };

            _installChain.InstallFilesInUse += ( s, e ) => { ShowFilesInUseMessage( e ); };

            // Only Warning, Error, User and Fatal messages reach the user as a message box. Any
            // other MSI message type is dropped without setting a Result here.
            _installChain.InstallMessage += ( s, e ) =>
            {
                switch (e.MessageType)
                {
                    case MsiMessageType.Warning:
                    case MsiMessageType.Error:
                    case MsiMessageType.User:
                    case MsiMessageType.Fatal:
                        log.WarnFormat( "Install Message {0} - {1}", e.MessageType, e.Message );
                        ShowMessageBox( e );
                        break;
                }
            };
        }

        /// <summary>
        /// Tells the chain how to proceed when files are locked by writing args.Result. The result
        /// is Ignore when nothing is listed or every listed entry matches a configured service.
        /// Otherwise it is the button the user picks in FilesInUseForm, cast from DialogResult.
        /// </summary>
        private void ShowFilesInUseMessage( FilesInUseEventArgs args )
        {
            if ( InvokeRequired )
            {
                // Invoke waits for the UI thread to finish the call, so args.Result is set before
                // the raising thread reads it.
                Invoke( (Action)( () => ShowFilesInUseMessage( args ) ) );
                return;
            }

            if ( !args.FilesInUse.Any() )
            {
                args.Result = MessageResult.Ignore;
                return;
            }

            var itemsInUse = args.FilesInUse.ToList();

            if ( _settings.Services != null && _settings.Services.Any() )
            {
                // Matches entries that contain any service name as a case-sensitive substring. For
                // example, with Services ["SvcA"], the list ["SvcA.exe (1234)", "lib.dll"] drops
                // the first entry and only "lib.dll" is shown. The query reads args.FilesInUse
                // rather than the copy being edited, so removing items inside the loop does not
                // disturb the enumeration.
                IEnumerable<string> serviceInUse = args.FilesInUse.Where( item => _settings.Services.Any( item.Contains ) );

                foreach ( string service in serviceInUse )
                {
                    itemsInUse.Remove( service );
                }
            }

            if ( itemsInUse.Count == 0 )
            {
                args.Result = MessageResult.Ignore;
                return;
            }

            // Joins the remaining entries, each followed by ';', into one string for the telemetry
            // event, e.g. "a.dll;b.dll;".
            var filesInUse = string.Empty;
            foreach (var file in itemsInUse)
            {
                filesInUse += file + ";";
            }
            OipClient.Instance.Event($"{Program.ProductName} Installer", "",
                $"InstallProgressPage ShowFilesInUseMessage: {filesInUse}");

            // Passing this page as owner makes the form modal over the wizard; it carries the
            // wizard's icon and is disposed after use.
            using ( var filesInUseForm = new FilesInUseForm( itemsInUse, args.Message ) {Icon = this.GetWizard().Icon} )
            {
                DialogResult result = filesInUseForm.ShowDialog( this );
                args.Result = (MessageResult)result;
            }
        }

        /// <summary>
        /// Shows an MSI message with the buttons, icon and default button the chain supplied,
        /// titled with the install name. The button pressed goes back to the chain through
        /// args.Result.
        /// </summary>
        private void ShowMessageBox( MsiMessageEventArgs args )
        {
            if ( InvokeRequired )
            {
                Invoke( (Action)( () => ShowMessageBox( args ) ) );
                return;
            }

            OipClient.Instance.Event($"{Program.ProductName} Installer", "", $"InstallProgressPage ShowMessageBox: {args.Message}");

            DialogResult result = MessageBox.Show( args.Message, _settings.InstallName, args.Buttons, args.Icon, args.DefaultButton );
            args.Result = (MessageResult)result;
        }

        private void SetDisplayText( string text )
        {
            if ( descriptionLabel.InvokeRequired )
            {
                descriptionLabel.Invoke( (Action)( () => SetDisplayText( text ) ) );
                return;
            }

            // TextContent.OINSTDATA_VB1_87 is a localized format string that receives the text as
            // {0}. The formatted label text is also sent as a telemetry event.
            descriptionLabel.Text = String.Format( TextContent.OINSTDATA_VB1_87, text );
            
            OipClient.Instance.Event($"{Program.ProductName} Installer", "", $"InstallProgressPage: {descriptionLabel.Text}");
        }

        /// <summary>
        /// ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, which the
        /// designer leaves at the default 0..100, so PercentComplete must stay within that range.
        /// </summary>
        private void SetProgressValue( int value )
        {
            if ( progressBar.InvokeRequired )
            {
                progressBar.Invoke( (Action)( () => SetProgressValue( value ) ) );
                return;
            }

            progressBar.Value = value;
        }

        #region Event Handlers

        /// <summary>
        /// When offline, the social panel stays hidden even if images were loaded.
        /// </summary>
        private void InstallProgressPage_SetActive( object sender, System.ComponentModel.CancelEventArgs e )
        {
            if ( !_settings.IsConnectedToInternet )
            {
                panelSocialIcons.Visible = false;
            }

            OipClient.Instance.Event($"{Program.ProductName} Installer", "", "InstallProgressPage activated.");
            // Buttons stay disabled for the whole install; the page is left through
            // RunWorkerCompleted instead. RunWorkerAsync throws InvalidOperationException if the
            // worker is still busy.
            SetWizardButtons( WizardButtons.None );

            // Start the install process.
            backgroundWorker.RunWorkerAsync();
        }

        #endregion

        #region Install BackgroundWorker event handlers

        /// <summary>
        /// DoWork runs on a thread-pool thread. Variables are handed to the chain before
        /// StartInstall, and each switch becomes its command-line flag or an empty string, e.g.
        /// IsSilentInstall true gives "/S". Because WaitForInstall returns before DoWork does,
        /// RunWorkerCompleted sees the chain's final InstallFailed state.
        /// </summary>
        private void backgroundWorker_DoWork( object sender, System.ComponentModel.DoWorkEventArgs e )
        {
            try
            {
                _installChain.AddInstallerVariable( "InstallDir", _settings.InstallPath );
                _installChain.AddInstallerVariable( "InstallationType", _settings.InstallationTypeAsConfigurationString );
                _installChain.SetInstallerVariable("SilentInstallFlag", _settings.IsSilentInstall ? "/S" : string.Empty);
                _installChain.SetInstallerVariable("LanguageSelectionHiddenFlag", _settings.IsLanguageSelectionHidden ? "/NoLanguageSelection" : string.Empty);
                _installChain.SetInstallerVariable("ADTestsDisabled", _settings.IsADTestsDisabled ? "/NoTests" : string.Empty);
                _installChain.SetInstallerVariable("ADTestsIgnored", _settings.IsADTestsIgnored ? "/IgnoreTestResults" : string.Empty);
                _installChain.AddInstallerVariable( "VolumeInstallPath", _settings.VolumeInstaller );
                _installChain.AddInstallerVariable( "InstallerCulture", _settings.InstallerCulture );
                OipClient.Instance.Event($"{Program.ProductName} Installer", "", $"Background Worker thread activated. Install Path: {_settings.InstallPath}, Install Type: {_settings.InstallationTypeAsConfigurationString}, Install is silent: {_settings.IsSilentInstall}");

                _installChain.StartInstall();
                _installChain.WaitForInstall();
            }
            catch ( Exception ex )
            {
                log.Error( ex );
                // Rethrowing hands the exception to RunWorkerCompleted through e.Error, which then
                // shows the failure page.
                throw;
            }
        }

        private void backgroundWorker_ProgressChanged( object sender, System.ComponentModel.ProgressChangedEventArgs e )
        {
            descriptionLabel.Text = e.UserState.ToString();
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread once DoWork ends. The cast assumes the hosting sheet is an
        /// InstallWizardSheet, which is the class that builds this page.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted( object sender, System.ComponentModel.RunWorkerCompletedEventArgs e )
        {
            var wizardSheet = (InstallWizardSheet)GetWizard();
            // An exception from the work or InstallFailed shows the failure page, else the finished page.
            if ( e.Error != null || _installChain.InstallFailed )
            {
                wizardSheet.ShowFailurePage();
            }
            else
            {
                wizardSheet.SetActivePage( "FinishedPage" );
            }
        }

        #endregion

        /// <summary>
        /// Forwards every cancel request from the wizard to the chain; this handler never sets
        /// e.Cancel.
        /// </summary>
        private void InstallProgressPage_QueryCancel( object sender, System.ComponentModel.CancelEventArgs e )
        {
            _installChain.CancelInstall();
        }

        /// <summary>
        /// Replace leaves the title unchanged when no {Name} placeholder remains. The label is
        /// reset to a fixed localized text, not the current installer's text.
        /// </summary>
        private void InstallProgressPage_ChangeUiCulture( object sender, UICultureEventArgs e )
        {
            Banner.Title.Text = Banner.Title.Text.Replace( "{Name}", _settings.InstallName );
            descriptionLabel.Text = TextContent.OINSTDATA_VB1_10;
        }
    }
}
