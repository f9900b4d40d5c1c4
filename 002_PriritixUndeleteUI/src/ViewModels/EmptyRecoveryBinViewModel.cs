/*
 * Screen that empties every recovery bin as soon as it is activated and shows progress in a single
 * status line, exported through MEF as IEmptyRecoveryBin. The emptying itself runs in
 * CommonActionsViewModelBase. This class overrides its hooks to set the status text and to refresh
 * the button, which reads Cancel while emptying and Close afterwards.
 */
using System.ComponentModel.Composition;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.ViewModels
{
    [Export(typeof(IEmptyRecoveryBin))]
    public class EmptyRecoveryBinViewModel : CommonActionsViewModelBase, IEmptyRecoveryBin
    {
        private string _statusLineText;

        public EmptyRecoveryBinViewModel()
        {}

        public override void Activate()
        {
            // Emptying starts before the base activation runs.
            EmptyAllRecoveryBins();
            base.Activate();
        }

        public bool IsFromCommandLine { get; set; }

        public override bool IsEmptyingRecoveryBins
        {
            get
            {
                return base.IsEmptyingRecoveryBins;
            }
            // Starting a run refreshes only the flag and the button text; finishing refreshes
            // every property so all bound values update together.
            protected set
            {
                base.IsEmptyingRecoveryBins = value;
                if (IsEmptyingRecoveryBins)
                {
                    NotifyOfPropertyChange(() => IsEmptyingRecoveryBins);
                    NotifyOfPropertyChange(()=>CancelCloseButtonText);
                }
                else
                {
                    NotifyAllPropertiesChange();
                }
            }
        }

        public string StatusLineText
        {
            get
            {
                return _statusLineText;
            }
            set
            {
                _statusLineText = value;
                NotifyOfPropertyChange(() => StatusLineText);
            }
        }

        public override void EmptyAllRecoveryBins()
        {
            // The status text is set before the base starts emptying.
            SetStatusLine(Strings.EmptyingRecoveryBin_Status_Text);

            base.EmptyAllRecoveryBins();
        }

        /// <summary>
        /// Only the main text is kept; details are ignored.
        /// </summary>
        public override void SetStatusLine(string text, string details = null)
        {
            StatusLineText = text;
        }

        public string CancelCloseButtonText
        {
            get
            {
                return IsEmptyingRecoveryBins == true ? Strings.Command_Cancel : Strings.Command_Close;
            }
        }
    }
}
