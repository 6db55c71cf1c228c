/*
 * Runs one publishing action as a result that is reported through the Completed event and never
 * rethrown. Execute calls the subclass's DoExecute with the publisher and settings given to the
 * constructor, and stores its return in Value. When submittedData is set, it then copies the
 * settings' additional values onto the saved connection with the same name and saves the app
 * settings. Success and failure both end by raising Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.PresentationFramework.RoutedMessaging;
using Brarozo.Shell;
using Brarozo.Shell.Models;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Generic;

namespace A
{
    internal abstract class ExecutionTask<T> : IResult
    {
        private readonly IPublisher _publisher;
        private readonly PublisherSettings _settings;
        /// <summary>
        /// When true, Execute saves the connection's addon settings both after success and after a
        /// failure.
        /// </summary>
        private readonly bool _submittedData;

        private T _value;
        /// <summary>
        /// Value takes this lock on every read and write, so a reader on another thread never sees
        /// a partly written T.
        /// </summary>
        private readonly object _valueLock = new object();

        protected ExecutionTask(IPublisher publisher, PublisherSettings settings, bool submittedData)
        {
            _publisher = publisher;
            _settings = settings;
            _submittedData = submittedData;
        }

        //Thread safe value access
        public T Value
        {
            get { lock (_valueLock) return _value; }
            set { lock (_valueLock) _value = value; }
        }

        /// <summary>
        /// Subclasses do the work here; the return becomes Value, and any exception is passed on as
        /// the Error in Completed.
        /// </summary>
        protected abstract T DoExecute(IPublisher publisher, PublisherSettings settings);

        public void Execute(ResultExecutionContext context)
        {
            try
            {
                Value = DoExecute(_publisher, _settings);
                if (_submittedData)
                {
                    SaveAdditionalSettings();
                }
                // Success is signalled with default args, so Error is null and WasCancelled is
                // false.
                OnCompleted(new ResultCompletionEventArgs());
            }
            catch (Exception ex)
            {
                // If SaveAdditionalSettings throws after a successful DoExecute, it runs a second
                // time here and the failure is reported. If it throws here, that failure is
                // ignored and the original error is reported.
                if (_submittedData)
                {
                    try
                    {
                        SaveAdditionalSettings();
                    }
                    catch (Exception)
                    {
                    }
                }
                // Failure is marked as cancelled, with the error attached; if DoExecute threw,
                // Value keeps what it held before.
                OnCompleted(new ResultCompletionEventArgs
                {
                    Error = ex,
                    WasCancelled = true
                });
            }
        }

        private void SaveAdditionalSettings()
        {
            // Connections are matched by name; if none matches, nothing is copied but the settings
            // are still saved. If two connections share the name, SingleOrDefault throws.
            var connection = App.Global.AppSettings.PublisherConnections.SingleOrDefault(el => el.ConnectionName == _settings.ConnectionName);
            if (connection != null)
            {
                // The connection gets a new dictionary built from the additional values, so later
                // changes to that dictionary don't reach the stored connection.
                connection.AddonSettings = new Dictionary<string, string>(_settings.AdditionalSettingsValues);
            }

            App.Global.SettingService.Save();
        }

        /// <summary>
        /// The empty delegate lets OnCompleted raise the event with no subscribers and no null
        /// check.
        /// </summary>
        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

        public void OnCompleted(ResultCompletionEventArgs e)
        {
            Completed(this, e);
        }
    }
}
