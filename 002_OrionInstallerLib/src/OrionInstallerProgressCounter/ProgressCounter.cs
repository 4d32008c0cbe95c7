using System;
using Microsoft.Deployment.WindowsInstaller;

namespace OrionInstallerProgressCounter
{
    /// <summary>
    /// Turns Windows Installer messages into one overall Progress between 0 and 1. Field 1 of a
    /// Progress record gives its kind: 0 resets the phase with field 2 as its total ticks (field 3
    /// = 1 runs backward, field 4 = 1 marks script generation); 1 makes each ActionData advance by
    /// field 2 ticks when field 3 is 1; 2 advances by field 2 ticks; 3 adds field 2 to the total.
    /// ActionStart ends the previous action's ActionData steps. Other messages are ignored.
    /// </summary>
    public class ProgressCounter
    {
        private readonly double _scriptPhaseWeight;
        private bool _scriptPhaseSeen;
        private double _phaseStart;
        private double _phaseShare;
        private int _total;
        private int _done;
        private bool _backward;
        private int _actionDataTicks;

        /// <summary>
        /// Script generation takes the first fifth of the overall progress.
        /// </summary>
        public ProgressCounter() : this(0.2)
        {
        }

        /// <summary>
        /// scriptPhaseWeight is the share, 0 to 1, of the overall progress that script generation
        /// takes; execution takes the rest, or all of it when no script phase was reported.
        /// </summary>
        public ProgressCounter(double scriptPhaseWeight)
        {
            _scriptPhaseWeight = scriptPhaseWeight;
            _phaseShare = 1;
        }

        public double Progress { get; private set; }

        public void ProcessMessage(InstallMessage messageType, Record messageRecord)
        {
            switch (messageType)
            {
                case InstallMessage.ActionStart:
                    _actionDataTicks = 0;
                    break;
                case InstallMessage.ActionData:
                    Advance(_actionDataTicks);
                    break;
                case InstallMessage.Progress:
                    ProcessProgress(messageRecord);
                    break;
            }
        }

        private void ProcessProgress(Record record)
        {
            switch (record.GetInteger(1))
            {
                case 0:
                    _total = record.GetInteger(2);
                    _backward = record.GetInteger(3) == 1;
                    _done = _backward ? _total : 0;
                    _actionDataTicks = 0;
                    if (record.GetInteger(4) == 1)
                    {
                        _scriptPhaseSeen = true;
                        _phaseStart = 0;
                        _phaseShare = _scriptPhaseWeight;
                    }
                    else
                    {
                        _phaseStart = _scriptPhaseSeen ? _scriptPhaseWeight : 0;
                        _phaseShare = 1 - _phaseStart;
                    }
                    Advance(0);
                    break;
                case 1:
                    _actionDataTicks = record.GetInteger(3) == 1 ? record.GetInteger(2) : 0;
                    break;
                case 2:
                    Advance(record.GetInteger(2));
                    break;
                case 3:
                    _total += record.GetInteger(2);
                    Advance(0);
                    break;
            }
        }

        private void Advance(int ticks)
        {
            _done += _backward ? -ticks : ticks;
            double phaseProgress = _total > 0 ? Math.Max(0.0, Math.Min(1.0, (double) _done / _total)) : 0;
            Progress = _phaseStart + _phaseShare * phaseProgress;
        }
    }
}
