/*
 * Runs one MSI package, either as a full install or as a reconfiguration of an installed product,
 * and turns the installer's messages into .NET events. Execute registers OnExternalUIMessage as
 * the external UI handler, enables an MSI log file, then calls InstallProduct or ConfigureProduct.
 * While that call runs, each message passes through ProcessMessage, which updates the progress
 * counter, asks whether to cancel, and dispatches by message type. Subscribers answer through the
 * Result field of the event arguments, and that value goes back to the installer. RebootRequired
 * is only meaningful after Execute returns without throwing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using log4net;
using OrionInstallerLib.Utils;
using Microsoft.Deployment.WindowsInstaller;

namespace OrionInstallerLib
{
    internal class MsiExecutor
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every event starts with an empty handler, so it can be raised without a null check even
        /// when nobody subscribes.
        /// </summary>
        public event EventHandler<MsiMessageEventArgs> MsiMessage = delegate { };
        public event EventHandler<ProgressEventArgs> ProgressChanged = delegate { };
        public event EventHandler<CancelEventArgs> QueryCancel = delegate { };
        public event EventHandler<FilesInUseEventArgs> FilesInUse = delegate { };
        public event EventHandler InstallStart = delegate { };
        public event EventHandler InstallEnd = delegate { };

        private readonly string _msiPath;
        private readonly InstallProgressCounter _progressCounter;
        /// <summary>
        /// Last percentage reported, so ProgressChanged fires only when the rounded value changes
        /// rather than on every message.
        /// </summary>
        private int _lastPercentComplete;

        /// <summary>
        /// One-shot cancel request: the next message handled returns Cancel to the installer and
        /// resets this flag to false.
        /// </summary>
        public bool Cancel { get; set; }

        public bool RebootRequired { get; private set; }

        public MsiExecutor(string msiPath)
        {
            _msiPath = msiPath;
            _lastPercentComplete = 0;
            _progressCounter = new InstallProgressCounter();
            this.RebootRequired = false;
        }

        /// <summary>
        /// Executes the MSI db passed in from the constructor
        /// </summary>
        public void Execute()
        {
            Execute(String.Empty);
        }

        /// <summary>
        /// Executes the MSI db passed in from the constructor
        /// </summary>
        /// <param name="commandLine">optional commandline</param>
        public void Execute(string commandLine)
        {
            Execute(commandLine, false);
        }

        /// <summary>
        /// Executes the MSI db passed in from the constructor
        /// </summary>
        /// <param name="commandLine">optional commandline</param>
        /// <param name="configure">a value indicating changes in the install state rather then a full install</param>
        public void Execute(string commandLine, bool configure)
        {
            try
            {
                // Message types delivered to the external UI handler; types left out here never
                // reach ProcessMessage.
                InstallLogModes logmode =
                    (InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Warning | InstallLogModes.User |
                     InstallLogModes.Info | InstallLogModes.FilesInUse | InstallLogModes.ResolveSource | InstallLogModes.OutOfDiskSpace
                     | InstallLogModes.ActionStart | InstallLogModes.ActionData | InstallLogModes.Progress
                     | InstallLogModes.CommonData | InstallLogModes.Initialize | InstallLogModes.Terminate | InstallLogModes.ShowDialog
                     | InstallLogModes.RMFilesInUse);

                // The internal UI stays silent apart from source resolution, so the installer's
                // own dialogs do not appear while messages go to the handler below.
                Installer.SetInternalUI(InstallUIOptions.Silent | InstallUIOptions.SourceResolutionOnly);
                Installer.SetExternalUI(OnExternalUIMessage, logmode);

                // The log is set up before either install call so that the MSI log covers the
                // whole run.
                SetupLogFile();
                if (configure)
                {
                    log.InfoFormat("Configuring {0} ({1})", _msiPath, commandLine);
                    // Configuration reads the product code from the package file, then applies
                    // commandLine to the installed product at the default install level, with the
                    // product's install state set to local.
                    var productCode = MsiDatabaseInfo.FromMsiFile(_msiPath).ProductCode;
                    // Reading the package left the UI plain silent; source resolution is allowed again.
                    Installer.SetInternalUI(InstallUIOptions.Silent | InstallUIOptions.SourceResolutionOnly);
                    Installer.ConfigureProduct(productCode, 0, InstallState.Local,
                                               commandLine);
                }
                else
                {
                    log.InfoFormat("Installing {0} ({1})", _msiPath, commandLine);
                    Installer.InstallProduct(_msiPath, commandLine);
                }
                // Set after the call from the installer's reboot flags, whether a reboot is only
                // required or has already been initiated.
                this.RebootRequired = Installer.RebootRequired || Installer.RebootInitiated;
                log.InfoFormat("This installation {0} require a reboot", this.RebootRequired? "will":"will not");
            }
            catch (InstallerException ex)
            {
                // The error record is logged for diagnosis and the original exception is rethrown
                // with its stack intact; RebootRequired keeps its earlier value.
                Record rec = ex.GetErrorRecord();
                log.ErrorFormat("Installer Exception.  Error Record: {0}  - Error Code: {1}", rec, ex.ErrorCode);
                throw;
            }
        }

        private void SetupLogFile()
        {
            string logDir = InstallerSettings.InstallerLogFolder;
            if (!Directory.Exists(logDir)) {
                Directory.CreateDirectory(logDir);
            }

            // The log name is the package file name plus ".log", for example Core.msi.log, inside
            // InstallerLogFolder.
            string logName = Path.GetFileName(_msiPath)+".log";
            Utils.Utils.RollFilenames(logDir, logName, 10); // save up to 10 old log-files

            logName = Path.Combine(logDir, logName);
            // Appends to the file and flushes after each line, using the modes from
            // InstallerSettings.
            Installer.EnableLog(InstallerSettings.LogModes, logName, true, true);
        }

        public MessageResult ProcessMessage(InstallMessage messageType, Record messageRecord, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            try
            {
                // Every message, whatever its type, feeds the progress counter first. Progress is
                // a fraction, so 0.456 becomes 46 percent.
                _progressCounter.ProcessMessage(messageType, messageRecord);
                int percentComplete = (int) Math.Round(100.0*_progressCounter.Progress);
                if (_lastPercentComplete != percentComplete)
                {
                    ProgressChanged(this, new ProgressEventArgs {Percent = percentComplete});
                    _lastPercentComplete = percentComplete;
                }

                var ce = new CancelEventArgs();
                // Cancellation is checked on every message, after progress and before dispatch,
                // from either the Cancel flag or any QueryCancel subscriber.
                QueryCancel(this, ce);

                if (Cancel || ce.Cancel)
                {
                    log.Info("MSI Installer canceling...");

                    Cancel = false;
                    return MessageResult.Cancel;
                }

                switch (messageType)
                {
                        // Error, warning, info and fatal messages are raised as MsiMessage with
                        // the record text; out-of-disk messages are reported as fatal with a
                        // formatted text.
                        case InstallMessage.Error:
                            return FireMsiMessage(MsiMessageType.Error, messageRecord.ToString(), buttons, icon, defaultButton);
                        case InstallMessage.Warning:
                            return FireMsiMessage(MsiMessageType.Warning, messageRecord.ToString(), buttons, icon, defaultButton);
                        case InstallMessage.Info:
                            return FireMsiMessage(MsiMessageType.Log, messageRecord.ToString(), buttons, icon, defaultButton);
                        case InstallMessage.FatalExit:
                            return FireMsiMessage(MsiMessageType.Fatal, messageRecord.ToString(), buttons, icon, defaultButton);
                        case InstallMessage.OutOfDiskSpace:
                            return FireMsiMessage(MsiMessageType.Fatal, FormatOutOfDiskError(messageRecord), buttons, icon, defaultButton);
                        case InstallMessage.FilesInUse:
                            return FireFilesInUse(messageRecord);
                        // Initialize and Terminate map to InstallStart and InstallEnd and are
                        // acknowledged with OK.
                        case InstallMessage.Initialize:
                            InstallStart(this, EventArgs.Empty);
                            return MessageResult.OK;
                        case InstallMessage.Terminate:
                            InstallEnd(this, EventArgs.Empty);
                            return MessageResult.OK;

        // Intentionally deaf to avoid spamming log:
                        case InstallMessage.User:
                        case InstallMessage.ResolveSource:
                        case InstallMessage.ShowDialog:
                        case InstallMessage.RMFilesInUse:
                        case InstallMessage.InstallStart:
                        case InstallMessage.InstallEnd:
                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("Skipped Processing for {0}.  Record: {1}", messageType, messageRecord.ToString());
                                var length = messageRecord.FieldCount;
                                // Field 0 holds the record's template text, so the dump runs from
                                // 0 through FieldCount inclusive.
                                for (int i = 0; i <= length; i++)
                                {
                                    log.DebugFormat("    {0} : {1}", i, messageRecord[i]);
                                }
                            }
                            break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a subscriber or from reading the record is logged and
                // swallowed, so the installer receives None rather than an error.
                log.Error("Exception while installing " + _msiPath, ex);
            }

            // Messages with no case of their own, such as ActionStart, ActionData and Progress,
            // end here with None, as do the skipped types.
            return MessageResult.None;
        }

        private MessageResult FireFilesInUse(Record record)
        {
            var filesInUse = new System.Collections.Generic.List<string>();
            log.Debug("Files In Use Record Dump:");
            // Fields after 0 come in pairs of process name and window title, so i starts at field
            // 1 and steps by 2.
            for (int i = 1; i < record.FieldCount; i += 2)
            {
                var process = record[i].ToString().Trim();
                var window = record[i + 1].ToString().Trim();
                log.DebugFormat("    {0}: Process Name: \"{1}\"   Window Title: \"{2}\"", i, process, window);

                // Entries for the OrionInstaller process are left out, compared
                // case-insensitively. The window title is preferred over the process name, and
                // entries with both empty are dropped.
                if (!process.Equals("OrionInstaller", StringComparison.OrdinalIgnoreCase))
                {
                    if (window.Length > 0)
                        filesInUse.Add(window);
                    else if (process.Length > 0)
                        filesInUse.Add(process);
                }
            }

            // Retry is the answer when no subscriber changes Result.
            var args = new FilesInUseEventArgs
                       {
                           Message = record[0].ToString(),
                           Result = MessageResult.Retry,
                           FilesInUse = filesInUse
                       };

            log.DebugFormat("Files In Use Arguments:");
            int index = 0;
            foreach (var fileInUse in args.FilesInUse) log.DebugFormat("    {0}: \"{1}\"", index++, fileInUse);

            FilesInUse(this, args);
            log.DebugFormat("Files In Use: someone returned: {0} ({1})", args.Result, (int)args.Result);

            // An Abort answer is returned to the installer as Cancel; any other answer passes
            // through unchanged.
            return (args.Result == MessageResult.Abort ? MessageResult.Cancel : args.Result);
        }

        private static string FormatOutOfDiskError(Record record)
        {
            // FieldCount isn't 2 because FieldCount property doesn't appear to be initizlized correctly
            if (record.FieldCount < 4)
            {
                return record.ToString();
            }

            // Fields 2, 3 and 4 are the drive, the space required and the space available in KB;
            // with fewer than four fields, the raw record text is used instead.
            return String.Format("There is not enough disk space on drive {0}.  The install requires {1} KB on drive {0}, but only {2} KB of disk space is available.", record[2], record[3], record[4]);
        }

        private MessageResult OnExternalUIMessage(InstallMessage type, Record record, MessageButtons buttons, MessageIcon icon, MessageDefaultButton button)
        {
            // The cast between enums assumes matching numeric values.
            return ProcessMessage(type, record, (MessageBoxButtons)buttons, (MessageBoxIcon)icon, (MessageBoxDefaultButton)button);
        }

        private MessageResult FireMsiMessage(MsiMessageType messageType, String message, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // Result starts at OK, which is what the installer gets when no MsiMessage subscriber
            // changes it.
            var messageArgs = new MsiMessageEventArgs
                              {
                                  Message = message,
                                  MessageType = messageType,
                                  Buttons = buttons,
                                  RawIcon = IconByTypeIfNone(messageType, icon),
                                  DefaultButton = defaultButton,
                                  Result = MessageResult.OK
                              };
            MsiMessage(this, messageArgs);
            return messageArgs.Result;
        }

        /// <summary>
        /// Keeps the installer's icon when one is given; only None is replaced by an icon chosen
        /// from the message type, so Warning gives MessageBoxIcon.Warning.
        /// </summary>
        private static MessageBoxIcon IconByTypeIfNone(MsiMessageType messageType, MessageBoxIcon original)
        {
            if (original != MessageBoxIcon.None)
            {
                return original;
            }
            switch (messageType)
            {
                case MsiMessageType.Fatal:
                case MsiMessageType.Error:
                    return MessageBoxIcon.Error;
                case MsiMessageType.Warning:
                    return MessageBoxIcon.Warning;
                case MsiMessageType.User:
                case MsiMessageType.Display:
                case MsiMessageType.Log:
                    return MessageBoxIcon.Information;
                default:
                    return original;
            }
        }
    }
}
