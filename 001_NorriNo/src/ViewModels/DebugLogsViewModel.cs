/*
 * Shows stored log entries as one text block, filtered by FilterText. The constructor reads
 * entries from LogDatabase into _cachedLogs once, and FilterLogsCommand rebuilds the text from
 * that cache without rereading the database.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using NorriNo.Database;
using PelbeRa.Core.Models;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    class DebugLogsViewModel : BaseContentViewModel
    {
        /// <summary>
        /// Filled only when RefreshLogsView runs with loadLogs true, which the constructor does.
        /// The filter command reuses this list.
        /// </summary>
        private List<LogEntry> _cachedLogs;

        private string _logsText;

        private string _filterText;

        public override bool IsLoading
        {
            get => base.IsLoading;
            set
            {
                base.IsLoading = value;
                ((Command) FilterLogsCommand).ChangeCanExecute();
            }
        }

        public string LogsText
        {
            get => _logsText;
            set => SetProperty(ref _logsText, value);
        }

        public string FilterText
        {
            get => _filterText;
            set => SetProperty(ref _filterText, value);
        }

        public ICommand FilterLogsCommand { private set; get; }

        public DebugLogsViewModel()
        {
            FilterLogsCommand = new Command(() =>
            {
                RefreshLogsView();
            }, () => !IsLoading);

            RefreshLogsView(true);
        }

        private void LoadLogs()
        {
            int lastDbId;

            // The last database id returned through the out parameter is not used here.
            _cachedLogs = LogDatabase.GetLogs(out lastDbId);
        }

        private void RefreshLogsView(bool loadLogs = false)
        {
            ShowLoadingText("Loading. Please wait...");
            // Loading and formatting run on a background thread. Setting LogsText and hiding the
            // loading text go back to the main thread.
            Task.Run(() =>
            {
                if (loadLogs)
                {
                    LoadLogs();
                }

                var logsStringBuilder = new System.Text.StringBuilder();
                foreach (LogEntry log in _cachedLogs)
                {
                    // A null or empty filter keeps every entry. Otherwise matching is a
                    // case-insensitive substring test on the message, done by lowercasing both
                    // sides.
                    if (String.IsNullOrEmpty(FilterText) || log.Message.ToLower().Contains(FilterText.ToLower()))
                    {
                        // Each line is the month/day and the time with milliseconds, then the
                        // message.
                        logsStringBuilder.AppendLine(log.Date.ToString("MM/dd HH:mm:ss.fff") + ": " + log.Message);
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    LogsText = logsStringBuilder.ToString();
                    HideLoadingText();
                });
            });
        }
    }
}
