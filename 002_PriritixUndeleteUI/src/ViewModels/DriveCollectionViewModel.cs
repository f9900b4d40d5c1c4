/*
 * Holds one DriveViewModel per drive in an observable list that bindings can watch, and is
 * exported through MEF as the IDriveCollection contract. Load turns each DriveSettings into a view
 * model that shares the given SettingsManager.
 */
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.DataInterface;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;

namespace Priritix.Undelete.UI.ViewModels
{
    [Export(typeof(IDriveCollection))]
    public class DriveCollectionViewModel : ObservableCollection<DriveViewModel>, IDriveCollection
    {
        public SettingsManager SettingsManager;

        /// <summary>
        /// Each call appends to the items already present rather than replacing them, so an empty
        /// list adds nothing. The object initializer supplies SettingsManager, which the
        /// DriveSettings constructor leaves unset.
        /// </summary>
        public void Load(SettingsManager settingsManager, List<DriveSettings> driveSettingsList)
        {
            foreach (var driveSettings in driveSettingsList)
            {
                var driveVM = new DriveViewModel(driveSettings)
                {
                    SettingsManager = settingsManager
                };

                Add(driveVM);
            }
        }
    }
}
