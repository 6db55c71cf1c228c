/*
 * Builds editable connection rows from the stored tracker connections. Each connection is joined
 * with the installed publisher of the same display name, which supplies its icon, custom fields
 * and flags.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Models;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;

namespace Brarozo.Shell.ViewModels
{
    internal static class SettingsViewModelUtils
    {
        /// <summary>
        /// One row per stored connection, in stored order, with its password decrypted. The
        /// connection's publisher (matched by display name) gives the icon and the custom fields,
        /// filled with the connection's values; a connection whose publisher is not installed
        /// keeps its row, without fields.
        /// </summary>
        public static IEnumerable<PublisherConnectionSettingViewModel> BuildPublisherConnectionSettingViewModels(
            IEnumerable<PublisherConnectionSetting> connections, IEnumerable<IPublisher> publishers)
        {
            // A null publisher or connection sequence counts as empty. Each publisher's metadata
            // is read once here, not once per connection.
            var infos = (publishers ?? Enumerable.Empty<IPublisher>()).Select(p => p.GetMetadata()).ToList();
            // The final ToList runs the projection at once, so passwords are decrypted and fields
            // filled before the caller enumerates the rows.
            return (connections ?? Enumerable.Empty<PublisherConnectionSetting>()).Select(connection =>
            {
                // When several publishers share a display name, the first one wins; no match gives
                // null and the fallbacks below.
                var info = infos.FirstOrDefault(i => i.DisplayName == connection.PublisherName);
                // No publisher, or one without field definitions, gives an empty list, so
                // CustomSettingFields is never null on these rows.
                var fields = info == null || info.CustomSettingFields == null
                    ? new List<CustomSettingFieldViewModel>()
                    : info.CustomSettingFields.Select(f => f.ToViewModel<CustomSettingFieldViewModel>()).ToList();
                foreach (var field in fields)
                {
                    string value;
                    // A field with no stored value, or a connection with no value dictionary, gets
                    // an empty string; stored values {"Project":"X"} fill only the Project field.
                    field.Value = connection.CustomSettingValues != null && connection.CustomSettingValues.TryGetValue(field.Name, out value) ? value : "";
                }

                // Without a publisher, the stored IconUri is kept and both Disable flags are
                // false. The password is decrypted only when the stored value is non-empty.
                return new PublisherConnectionSettingViewModel
                {
                    PublisherName = connection.PublisherName,
                    ConnectionName = connection.ConnectionName,
                    Url = connection.Url,
                    UserName = connection.UserName,
                    Password = string.IsNullOrEmpty(connection.EncryptedPassword) ? null : EncryptionUtils.Decrypt(connection.EncryptedPassword),
                    IsDefault = connection.IsDefault,
                    SmallIconUri = info != null ? info.SmallIconUri : connection.IconUri,
                    CustomSettingFields = new ObservableCollection<CustomSettingFieldViewModel>(fields),
                    DisableDefaultSettingFields = info != null && info.DisableDefaultSettingFields,
                    DisableVerification = info != null && info.DisableVerification,
                    AddonSettings = connection.AddonSettings
                };
            }).ToList();
        }
    }
}
