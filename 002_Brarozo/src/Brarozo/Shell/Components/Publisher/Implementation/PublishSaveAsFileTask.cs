/*
 * Publishes the open document through a given publisher. First it normalizes the publisher's
 * stored per-connection settings, then it builds a PublishingRecord from the document view model
 * and hands it to Publish together with the attachment callback. DoExecute calls
 * EnsureSettingStorage before building the record, so for the six listed publishers the settings
 * reach Publish holding an entry under ConnectionName, stored as XML and stamped with the current
 * assembly version. Settings for any other publisher are left untouched.
 */
using System.Linq;
using Brarozo.Shell.ViewModels;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Generic;

namespace Brarozo.Shell.Components.Publisher.Implementation
{
	internal class PublishSaveAsFileTask : A.ExecutionTask<PublishingResult>
	{
		private readonly DocumentViewModel viewModel;

		/// <summary>
		/// Passed unchanged to Publish, which uses it to obtain attachments for trace steps.
		/// </summary>
		private readonly AttachmentFunc stepAttachmentFunc;

		public PublishSaveAsFileTask(IPublisher publisher, PublisherSettings settings, string workingFolder, DocumentViewModel viewModel, AttachmentFunc stepAttachmentFunc)
			: base(publisher, settings, true)
		{
			this.viewModel = viewModel;
			this.stepAttachmentFunc = stepAttachmentFunc;
		}

		protected override PublishingResult DoExecute(IPublisher publisher, PublisherSettings settings)
		{
			// Must run before Publish, because it may rewrite settings.AdditionalSettingsValues in
			// place.
			EnsureSettingStorage(publisher, settings);
			PublishingRecord publishingRecord = new PublishingRecord();
			publishingRecord.Title = viewModel.Title;
			publishingRecord.Description = viewModel.Description;
			publishingRecord.TraceSteps = viewModel.GetTraceSteps();
			publishingRecord.EnvironmentInformation = viewModel.GetEnvironmentInformation();
			publishingRecord.Summary = viewModel.GetDocumentSummary();
			return publisher.Publish(settings, publishingRecord, stepAttachmentFunc);
		}

		private void EnsureSettingStorage(IPublisher publisher, PublisherSettings settings)
		{
			// The display name is lowered before the lookup, so matching ignores case; a name
			// outside these six returns at once with no changes.
			string[] checkedPublishers = new string[6] { "file", "outlook", "clipboard", "json export", "visio", "word" };
			PublisherInfo metadata = publisher.GetMetadata();
			if (!checkedPublishers.Contains(metadata.DisplayName.ToLower()))
			{
				return;
			}
			PublisherSettingStorage publisherSettingStorage = null;
			// When the dictionary is null or has no keys, a default storage is used, and a null
			// dictionary is created first.
			if (settings.AdditionalSettingsValues == null || settings.AdditionalSettingsValues.Keys.Count == 0)
			{
				if (settings.AdditionalSettingsValues == null)
				{
					settings.AdditionalSettingsValues = new System.Collections.Generic.Dictionary<string, string>();
				}
				publisherSettingStorage = new PublisherSettingStorage();
			}
			else if (!settings.AdditionalSettingsValues.ContainsKey(settings.ConnectionName) || (!settings.AdditionalSettingsValues[settings.ConnectionName].TryToObject<PublisherSettingStorage>(out publisherSettingStorage) || publisherSettingStorage.Version != AssemblyUtils.Version))
			{
				// Reached when the ConnectionName entry is missing, does not parse as a
				// PublisherSettingStorage, or carries a different assembly version; the whole
				// dictionary is then passed to the upgrade step.
				System.Collections.Generic.Dictionary<string, string> dictionary = A.UpgradeFactory.Upgrade(metadata.DisplayName, settings.ConnectionName, settings.AdditionalSettingsValues);
				if (dictionary.ContainsKey(settings.ConnectionName) && dictionary[settings.ConnectionName].TryToObject<PublisherSettingStorage>(out publisherSettingStorage))
				{
					// A usable upgraded entry replaces everything: all keys are cleared, and only
					// this connection's entry is written back below.
					settings.AdditionalSettingsValues.Clear();
				}
				else
				{
					// If the upgrade gives nothing parseable, this connection falls back to
					// defaults while the other keys stay.
					publisherSettingStorage = new PublisherSettingStorage();
				}
			}
			// Every path reaches here with a storage object, including a current entry parsed
			// directly in the condition above; it is re-stamped and written back as XML.
			publisherSettingStorage.Version = AssemblyUtils.Version;
			settings.AdditionalSettingsValues[settings.ConnectionName] = publisherSettingStorage.ToXml();
		}
	}
}
