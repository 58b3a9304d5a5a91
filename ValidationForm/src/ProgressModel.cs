/*
 * Base class for work shown in ProgressView. A subclass implements StartProcess, whose bool
 * becomes the view's Result, and sets ProgressStatus. The status is mapped to an animated image,
 * or to null for any status other than InProgress and DoneSucessfully.
 */
using System;
using System.ComponentModel;

namespace ValidationForm
{
    public abstract class ProgressModel : INotifyPropertyChanged
    {
        public abstract bool StartProcess();

        private ProgressStatus _progressStatus;

        public ProgressStatus ProgressStatus
        {
            get
            {
                return _progressStatus;
            }
            set
            {
                _progressStatus = value;
                // Only ProgressStatusImage is announced, not ProgressStatus. So bindings that
                // depend on ProgressStatus itself are not refreshed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressStatusImage"));
            }
        }

        public Uri ProgressStatusImage
        {
            get
            {
                switch (ProgressStatus)
                {
                    case ProgressStatus.InProgress:
                        // The relative URIs are resolved by the consuming binding, against the
                        // application's resources.
                        return new Uri("Resources/Processing.gif", UriKind.RelativeOrAbsolute);
                    case ProgressStatus.DoneSucessfully:
                        return new Uri("Resources/ProcessingDone.gif", UriKind.RelativeOrAbsolute);
                    default:
                        return null;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
